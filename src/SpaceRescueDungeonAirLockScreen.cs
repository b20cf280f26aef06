/*
 * Shows the airlock screen's progress on three dungeon objectives: fires, wobblies and power, each
 * with its own pair of objects to show and hide. Server code calls a Server method, which
 * broadcasts an RPC to all receivers. The matching Client handler sets that objective's completion
 * flag and swaps its objects. The flags are set only inside the handlers, so a Server method stops
 * re-broadcasting once this peer has applied that objective.
 */
using HawkNetworking;
using UnityEngine;

public class SpaceRescueDungeonAirLockScreen : HawkNetworkBehaviour
{
    [SerializeField] GameObject showWhenFiresCompleted;
    [SerializeField] GameObject hideWhenFiresCompleted;
    [SerializeField] GameObject showWhenWobbliesCompleted;
    [SerializeField] GameObject hideWhenWobbliesCompleted;
	[SerializeField] GameObject showWhenPowerCompleted;
	[SerializeField] GameObject hideWhenPowerCompleted;

    byte RPC_CLIENT_COMPLETED_FIRES;
    byte RPC_CLIENT_COMPLETED_WOBBLIES;
    byte RPC_CLIENT_COMPLETED_POWER;

    bool bCompletedWobblies;
    bool bCompletedFires;
    bool bCompletedPower;

	protected override void RegisterRPCs(HawkNetworkObject networkObject)
	{
		base.RegisterRPCs(networkObject);
		
		// Each handler is registered with the Server validate mask, and the returned byte id is
		// what the matching Server method sends.
		RPC_CLIENT_COMPLETED_FIRES = networkObject.RegisterRPC(ClientCompletedFires, RPCValidateMask.Server);
        RPC_CLIENT_COMPLETED_WOBBLIES = networkObject.RegisterRPC(ClientCompletedWobblies, RPCValidateMask.Server);
        RPC_CLIENT_COMPLETED_POWER = networkObject.RegisterRPC(ClientCompletedPower, RPCValidateMask.Server);
	}

    public void ServerCompletedWobblies()
    {
        // Only the server broadcasts; on a client, or before a network object exists, the call
        // does nothing.
        if (networkObject == null || !networkObject.IsServer())
            return;
        
         // Skips a repeat broadcast once this peer's handler has already marked wobblies as
         // complete.
         if (bCompletedWobblies)
            return;
        
        networkObject.SendRPC(RPC_CLIENT_COMPLETED_WOBBLIES, true, RPCRecievers.All);
    }

    public void ServerCompletedFires()
    {
        if (networkObject == null || !networkObject.IsServer())
            return;
        
        if (bCompletedFires)
            return;
        
        networkObject.SendRPC(RPC_CLIENT_COMPLETED_FIRES, true, RPCRecievers.All);
    }
    
    public void ServerCompletedPower()
    {
        if (networkObject == null || !networkObject.IsServer())
            return;

        if (bCompletedPower)
            return;

        networkObject.SendRPC(RPC_CLIENT_COMPLETED_POWER, true, RPCRecievers.All);
    }

    void ClientCompletedPower(HawkNetReader reader, HawkRPCInfo info)
    {
	    // The flag is set before the visuals so later Server calls see the objective as done; an
	    // unassigned show or hide object is simply skipped.
	    bCompletedPower = true;
	    
	    if (showWhenPowerCompleted)
		{
		    showWhenPowerCompleted.SetActive(true);
	    }
	    
	    if (hideWhenPowerCompleted)
		{
		    hideWhenPowerCompleted.SetActive(false);
	    }
    }

    void ClientCompletedWobblies(HawkNetReader reader, HawkRPCInfo info)
    {
        bCompletedWobblies = true;
	    
	    if (showWhenWobbliesCompleted)
		{
		    showWhenWobbliesCompleted.SetActive(true);
	    }
	    
	    if (hideWhenWobbliesCompleted)
		{
		    hideWhenWobbliesCompleted.SetActive(false);
	    }
    }

    void ClientCompletedFires(HawkNetReader reader, HawkRPCInfo info)
	{
		bCompletedFires = true;
		
		if (showWhenFiresCompleted)
		{
			showWhenFiresCompleted.SetActive(true);
		}
		
		if (hideWhenFiresCompleted)
		{
			hideWhenFiresCompleted.SetActive(false);
		}
	}
}
