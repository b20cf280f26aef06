/*
 * Runs a networked coffee machine. An interaction asks the server to pour, and the server tells
 * every client to play the pour clip. Animation_SpawnCoffee spawns the coffee on the server
 * through a limit spawner. Interaction is refused while the animation plays, and the server checks
 * again before it broadcasts.
 */
using UnityEngine;
using HawkNetworking;
using UnityEngine.AddressableAssets;

public class SpaceCoffeeMachine : HawkNetworkBehaviour
{
    private byte RPC_CLIENT_MAKECOFFEE;

    private byte RPC_SERVER_MAKECOFFEE;

    [SerializeField]
    private Animation animation;

    [SerializeField]
    private AnimationClip pourClip;

    [SerializeField]
    private ActionInteractBasic interactBasic;

    [SerializeField]
    private DynamicObjectLimitSpawner limitSpawner;

    [SerializeField]
    private AssetReference coffeePrefab;

    [SerializeField]
    private Transform coffeeSpawnPoint;

    protected override void RegisterRPCs(HawkNetworkObject networkObject)
    {
        base.RegisterRPCs(networkObject);
        RPC_CLIENT_MAKECOFFEE = networkObject.RegisterRPC((HawkNetworkObject.RPCCallback)ClientMakeCoffee, RPCValidateMask.Server);
        RPC_SERVER_MAKECOFFEE = networkObject.RegisterRPC((HawkNetworkObject.RPCCallback)ServerMakeCoffee);
    }

    private void Animation_SpawnCoffee()
    {
        // Only the server spawns, through the limit spawner, at the spawn point's position and
        // rotation.
        if (networkObject != null && networkObject.IsServer() && coffeeSpawnPoint && coffeePrefab != null && limitSpawner)
        {
            limitSpawner.ServerSpawn(coffeePrefab, null, coffeeSpawnPoint.position, coffeeSpawnPoint.rotation);
        }
    }

    protected override void NetworkStart(HawkNetworkObject networkObject)
    {
        base.NetworkStart(networkObject);
        interactBasic.onInteract += OnInteract;
        interactBasic.isAllowedToInteract.AddCallback(IsAllowedToInteract);
    }

    private void OnInteract(PlayerController controller)
    {
        if (networkObject != null)
        {
            // Any peer may send this request, since the server RPC is registered without a
            // validate mask.
            networkObject.SendRPC(RPC_SERVER_MAKECOFFEE, RPCRecievers.Server);
        }
    }

    private void ServerMakeCoffee(HawkNetReader reader, HawkRPCInfo info)
    {
        // The server ignores requests while its own animation plays, so a pour in progress is not
        // restarted by another player.
        if (animation && !animation.isPlaying && networkObject != null)
        {
            networkObject.SendRPC(RPC_CLIENT_MAKECOFFEE, RPCRecievers.AllClients);
        }
    }

    private void ClientMakeCoffee(HawkNetReader reader, HawkRPCInfo info)
    {
        if (animation && pourClip)
        {
            animation.Play(pourClip.name);
        }
    }

    private bool IsAllowedToInteract(PlayerController controller)
    {
        if (animation)
        {
            // With no Animation assigned, interaction is never allowed.
            return !animation.isPlaying;
        }
        return false;
    }
}
