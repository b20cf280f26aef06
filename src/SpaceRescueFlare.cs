using HawkNetworking;
using UnityEngine;

/// <summary>
/// Grab events become a server RPC carrying a timestep and a flag. First grab sends false, last
/// release sends true. Receivers pass the flag straight to SetPlaying.
/// </summary>
public class SpaceRescueFlare : HawkNetworkSubBehaviour
{
    private byte RPC_CLIENT_SET_FLARE_ON;

    [SerializeField]
    private GrabStat grabStat;
    [SerializeField]
    private BaseParticle particle;

    private ulong previousTimestep;
    
    public override void RegisterRPCs(HawkNetworkObject networkObject)
    {
        base.RegisterRPCs(networkObject);
        RPC_CLIENT_SET_FLARE_ON = networkObject.RegisterRPC(ClientSetFlareOn, RPCValidateMask.Server);
    }

    public override void NetworkStart(HawkNetworkObject networkObject)
    {
        base.NetworkStart(networkObject);

        grabStat.onFirstGrab += OnFirstGrab;
        grabStat.onLastRelease += OnLastRelease;
    }

    private void OnFirstGrab(PlayerCharacter character, RagdollHandJoint handJoint)
    {
        // Local grab update is turned off since objects that are not originalObjects do not get their grabs from the server. Only original objects are local.
        WorldDynamicObject dynamicObject = GetComponent<WorldDynamicObject>();
        if (dynamicObject && dynamicObject.IsOrignalObject())
        {
            return;
        }
        
        // Only the server broadcasts. The timestep travels with the flag so receivers can drop
        // stale or reordered messages.
        if (networkObject != null && networkObject.IsServer())
        {
            networkObject.SendRPC(RPC_CLIENT_SET_FLARE_ON, true, RPCRecievers.All |  RPCRecievers.AllClients, HawkNetworkManager.DefaultInstance.GetTimestep(), false);
        }
    }
    
    private void OnLastRelease(PlayerCharacter character, RagdollHandJoint handJoint)
    {
        // Local grab update is turned off since objects that are not originalObjects do not get their grabs from the server. Only original objects are local.
        WorldDynamicObject dynamicObject = GetComponent<WorldDynamicObject>();
        if (dynamicObject && dynamicObject.IsOrignalObject())
        {
            return;
        }
        
        if (networkObject != null && networkObject.IsServer())
        {
            networkObject.SendRPC(RPC_CLIENT_SET_FLARE_ON, true, RPCRecievers.All |  RPCRecievers.AllClients, HawkNetworkManager.DefaultInstance.GetTimestep(), true);
        }
    }

    private void ClientSetFlareOn(HawkNetReader reader, HawkRPCInfo info)
    {
        ulong timestep = reader.ReadUInt64();
        // Updates whose timestep is not newer than the last one applied are dropped, including
        // exact duplicates. A dropped message's flag is never read.
        if (previousTimestep >= timestep)
        {
            return;
        }

        previousTimestep = timestep;
        bool bFlareOn = reader.ReadBoolean();
        
        if (particle)
        {
            particle.SetPlaying(bFlareOn);
        }
    }
}
