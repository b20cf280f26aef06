/*
 * Holds an ore's sale value and icon, and lets the server show a one-off processed effect on every
 * peer. RegisterRPCs must run first so the RPC id is set. ServerProcessOre does nothing off the
 * server and otherwise sends that RPC to all receivers. Each receiver then plays the effect.
 */
using HawkNetworking;
using UnityEngine.AddressableAssets;
using UnityEngine.Localization;
using UnityEngine;

/// <summary>
/// The processed ore that appears in the processor.
/// </summary>
[DisallowMultipleComponent]
public class AsteroidMiningOre : HawkNetworkSubBehaviour
{
    byte RPC_CLIENT_PROCESSED;

    [SerializeField]
    int worthMoney;

    [SerializeField]
    AssetReferenceT<Sprite> icon = null;

    [SerializeField]
    BaseParticleInstance oreProcessedFX = null;

    public override void RegisterRPCs(HawkNetworkObject networkObject)
    {
        base.RegisterRPCs(networkObject);

        RPC_CLIENT_PROCESSED = networkObject.RegisterRPC(ClientProcessed, RPCValidateMask.Server);
    }

    public void ServerProcessOre ()
    {
        if (networkObject == null || !networkObject.IsServer())
            return;

        networkObject.SendRPC(RPC_CLIENT_PROCESSED, RPCRecievers.All);
    }

    void ClientProcessed (HawkNetReader reader, HawkRPCInfo info)
    {
        // The object is switched on only long enough to play the effect, so it ends up inactive on
        // every receiver.
        gameObject.SetActive(true);
        oreProcessedFX.PopPlayPush();
        gameObject.SetActive(false);
    }

    public int GetWorthMoney() { return worthMoney; }

    public AssetReferenceT<Sprite> GetIcon() { return icon; }
}
