/*
 * Accepts chosen prefabs dropped into a trigger and plays a matching cutscene on every client.
 * Only the server reacts to trigger entries. It matches the object's asset id against each entry's
 * accepted prefabs, broadcasts that entry's index by RPC and vanishes the object. Clients then run
 * that entry's animation one cutscene at a time and invoke its completion event when it ends.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.AddressableAssets;
using HawkNetworking;

public class SpaceBlackHoleMachine : HawkNetworkBehaviour
{
    /// <summary>
    /// Id returned at registration, where the client RPC is registered with server validation.
    /// </summary>
    private byte RPC_CLIENT_CHECK;

    [SerializeField]
    private SpaceBlackHoleMachineData[] machineDatas;

    [SerializeField]
    private ColliderTriggerEvent colliderTrigger;

    /// <summary>
    /// Set while a cutscene plays, so later requests wait their turn in CheckCutscene.
    /// </summary>
    private bool bRunningCutscene;

    protected override void RegisterRPCs(HawkNetworkObject networkObject)
    {
        base.RegisterRPCs(networkObject);
        RPC_CLIENT_CHECK = networkObject.RegisterRPC((HawkNetworkObject.RPCCallback)ClientCheckObject, RPCValidateMask.Server);
    }

    protected override void NetworkStart(HawkNetworkObject networkObject)
    {
        base.NetworkStart(networkObject);
        colliderTrigger.onTriggerEnter.AddListener(OnColliderTriggerEventEnter);
    }

    private IEnumerator CheckCutscene(SpaceBlackHoleMachineData data)
    {
        // Coroutines run one at a time, so the first waiter to see the flag clear claims it before
        // the others check it.
        while (bRunningCutscene)
        {
            yield return null;
        }
        bRunningCutscene = true;
        if (data.animation)
        {
            data.animation.PlayState();
            // Yields once before polling, so the completion check begins the frame after
            // PlayState.
            yield return null;
            while (data.animation.IsAnimationPlaying())
            {
                yield return null;
            }
            data.onComplete?.Invoke();
        }
        bRunningCutscene = false;
    }

    private void OnColliderTriggerEventEnter(ColliderTriggerEvent triggerEvent, Collider collider)
    {
        if (networkObject == null || !networkObject.IsServer())
        {
            return;
        }
        DynamicObject dynamicObject = collider.GetComponentInParent<DynamicObject>();
        if (!dynamicObject || !dynamicObject.gameObject.activeInHierarchy || dynamicObject.networkObject == null)
        {
            return;
        }
        // The sbyte cast limits usable entries to indexes 0 through 127. A result of -1 means no
        // entry accepts this prefab.
        sbyte validBlackHoleDataIndex = GetValidBlackHoleDataIndex(dynamicObject);
        if (validBlackHoleDataIndex < 0)
        {
            return;
        }
        networkObject.SendRPC(RPC_CLIENT_CHECK, RPCRecievers.AllClients, validBlackHoleDataIndex);
        VanishComponent.VanishAndDestroy(dynamicObject.gameObject);
    }

    private void ClientCheckObject(HawkNetReader reader, HawkRPCInfo info)
    {
        sbyte index = reader.ReadSByte();
        // Drops any index that falls outside this client's machineDatas array.
        if (index >= 0 && machineDatas.Length != 0 && index < machineDatas.Length)
        {
            StartCoroutine(CheckCutscene(machineDatas[index]));
        }
    }

    /// <summary>
    /// Returns the first entry in array order that lists the object's asset GUID, so an object
    /// accepted by two entries always gets the lower index.
    /// </summary>
    private sbyte GetValidBlackHoleDataIndex(DynamicObject dynamicObject)
    {
        for (int i = 0; i < machineDatas.Length; i++)
        {
            foreach (AssetReference assetReference in machineDatas[i].acceptedPrefabs)
            {
                if (assetReference.AssetGUID == dynamicObject.GetAssetIdRaw())
                {
                    return (sbyte)i;
                }
            }
        }
        return -1;
    }
}
