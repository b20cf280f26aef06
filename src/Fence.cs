using HawkNetworking;
using UnityEngine;

/// <summary>
/// A fence that something can break (BrakeFence, on any peer; the server decides) and the server
/// can put back (ServerRecoverFence). Every peer shows the intact or the broken pieces. A broken
/// fence is destroyed after destroySecondsAfterBroken, unless SetDontDestroy(true) keeps it so it
/// can be recovered.
/// </summary>
public class Fence : HawkNetworkBehaviour
{
    private byte RPC_CLIENT_SET_BROKEN;

    [SerializeField]
    private GameObject intactObject;

    [SerializeField]
    private GameObject brokenObject;

    [SerializeField]
    private float destroySecondsAfterBroken = 30f;

    private bool bBroken;

    private bool bDontDestroy;

    protected override void RegisterRPCs(HawkNetworkObject networkObject)
    {
        base.RegisterRPCs(networkObject);

        RPC_CLIENT_SET_BROKEN = networkObject.RegisterRPC(ClientSetBroken, RPCValidateMask.Server);
    }

    public void SetDontDestroy(bool bDontDestroy)
    {
        this.bDontDestroy = bDontDestroy;
    }

    public void BrakeFence()
    {
        if (bBroken || networkObject == null || !networkObject.IsServer())
            return;

        networkObject.SendRPC(RPC_CLIENT_SET_BROKEN, RPCRecievers.All, true);
        if (!bDontDestroy)
        {
            networkObject.Destroy(destroySecondsAfterBroken);
        }
    }

    public void ServerRecoverFence()
    {
        if (!bBroken || networkObject == null || !networkObject.IsServer())
            return;

        networkObject.SendRPC(RPC_CLIENT_SET_BROKEN, RPCRecievers.All, false);
    }

    private void ClientSetBroken(HawkNetReader reader, HawkRPCInfo info)
    {
        bBroken = reader.ReadBoolean();
        if (intactObject)
        {
            intactObject.SetActive(!bBroken);
        }
        if (brokenObject)
        {
            brokenObject.SetActive(bBroken);
        }
    }
}
