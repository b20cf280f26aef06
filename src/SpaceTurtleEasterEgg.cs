/*
 * Spawns a turtle and hands out reward clothes once a linked bundle button system reports
 * completion. The server learns of completion from onSystemComplete, or finds the system already
 * complete at network start, and sends an RPC to all clients. Each client then instantiates the
 * turtle prefab through Addressables at the spawn point, plays its "Intro" animation, and after a
 * second rewards every local player controller. A player controller assigned later gets the
 * clothes through the GameInstance callback if the system is complete by then. The addressable
 * handle blocks a second spawn and is released on destroy.
 */
using System.Collections;
using HawkNetworking;
using UnityEngine;
using UnityEngine.AddressableAssets;

public class SpaceTurtleEasterEgg : HawkNetworkSubBehaviour
{
    byte RPC_CLIENT_COMPLETE;

    [SerializeField]
    BundleButtonSystem bundleButtonSystem;

    [SerializeField]
    AssetReference turtlePrefab;

    [SerializeField]
    Transform turtleSpawnPoint;

    [SerializeField]
    RewardClothesData rewardClothes;

    /// <summary>
    /// Stays invalid until ClientComplete starts the spawn; its validity is what stops a second
    /// spawn and decides whether OnDestroy releases an instance.
    /// </summary>
    UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationHandle<GameObject> turtleInstance;

    public override void RegisterRPCs(HawkNetworkObject networkObject)
    {
        base.RegisterRPCs(networkObject);

        RPC_CLIENT_COMPLETE = networkObject.RegisterRPC(ClientComplete, RPCValidateMask.Server);
    }

    public override void NetworkStart(HawkNetworkObject networkObject)
    {
        base.NetworkStart(networkObject);

        // Subscribing and then checking covers a system that completed before this object started
        // networking, since its event would not fire again.
        bundleButtonSystem.onSystemComplete += OnSystemComplete;
        if (bundleButtonSystem.IsSystemComplete())
        {
            OnSystemComplete(bundleButtonSystem);
        }
    }

    private void OnEnable()
    {
        GameInstance.onAssignedPlayerController += OnAssignedPlayerController;
    }

    private void OnDisable()
    {
        GameInstance.onAssignedPlayerController -= OnAssignedPlayerController;
    }

    void OnAssignedPlayerController(PlayerController playerController)
    {
        if (playerController && playerController.IsLocal())
        {
            // Only a local controller, and only once the system is complete, gets the late reward.
            if (bundleButtonSystem && bundleButtonSystem.IsSystemComplete())
            {
                StartCoroutine(GiveClothesLocal(playerController));
            }
        }
    }

    IEnumerator GiveClothesLocal(PlayerController playerController)
    {
        // The controller is checked again after the wait because it may have been destroyed in the
        // meantime.
        yield return new WaitForSeconds(1f);

        if (rewardClothes && playerController)
        {
            rewardClothes.RewardLocal(playerController);
        }
    }

    private void OnDestroy()
    {
        if (turtleInstance.IsValid())
        {
            Addressables.ReleaseInstance(turtleInstance);
        }
    }

    void OnSystemComplete(BundleButtonSystem buttonSystem)
    {
        if (networkObject != null && networkObject.IsServer())
        {
            networkObject.SendRPC(RPC_CLIENT_COMPLETE, true, HawkNetworking.RPCRecievers.AllClients);
        }
    }

    void ClientComplete(HawkNetReader reader, HawkRPCInfo info)
    {
        // A second completion RPC would otherwise start another turtle instance and overwrite the
        // handle.
        if (turtleInstance.IsValid())
        {
            return;
        }

        if (turtlePrefab != null && turtlePrefab.RuntimeKeyIsValid() && turtleSpawnPoint)
        {
            turtleInstance = Addressables.InstantiateAsync(turtlePrefab, turtleSpawnPoint.position, turtleSpawnPoint.rotation);
            // The Intro animation has to start from the completion callback because the instance
            // only exists once loading finishes; a failed load simply leaves no animation.
            turtleInstance.Completed += x =>
            {
                if (x.Status == UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationStatus.Succeeded)
                {
                    GameObject go = x.Result;
                    if (go)
                    {
                        Animator animator =go.GetComponentInChildren<Animator>();
                        if (animator)
                        {
                            animator.Play("Intro");
                        }
                    }
                }
            };

            // The clothes reward runs whether or not the turtle load succeeds.
            StartCoroutine(GiveClothesDelayed());
        }
    }

    IEnumerator GiveClothesDelayed()
    {
        if (rewardClothes)
        {
            yield return new WaitForSeconds(1f);

            PlayerController[] controllers = UnitySingleton<GameInstance>.Instance.GetLocalPlayerControllers();
            foreach (PlayerController playerController in controllers)
            {
                rewardClothes.RewardLocal(playerController);
            }
        }
    }
}
