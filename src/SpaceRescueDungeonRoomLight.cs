/*
 * Switches a room's lights between on, off and docking-warning sets. Before StartLightSystem runs,
 * AddClosestPower collects the power sources tied for the lowest index seen. StartLightSystem then
 * subscribes to their power-on events, and the lights turn on once every collected source reports
 * powered. NetworkStart first shows the off state. The server sets the docking warning through an
 * RPC to all receivers, and while active it overrides the on and off sets.
 */
using System.Collections.Generic;
using HawkNetworking;
using UnityEngine;

public class SpaceRescueDungeonRoomLight : HawkNetworkSubBehaviour
{
    [SerializeField] GameObject[] lightsOn;
    [SerializeField] GameObject[] lightsOff;
    [SerializeField] GameObject[] dockingWarningLights;

    /// <summary>
    /// Holds the sources tied for the lowest closestPowerIndex; if it is empty, CheckPower turns
    /// the lights on at once.
    /// </summary>
    List<SpaceRescueDungeonRoomPower> powerAffectingLights = new List<SpaceRescueDungeonRoomPower>();

    /// <summary>
    /// Starts at int.MaxValue so the first AddClosestPower call always wins.
    /// </summary>
    int closestPowerIndex = int.MaxValue;

    // Enable lights after power is granted
    bool bStartedSystem;

    byte RPC_CLIENT_SET_DOCKING_WARNING;

    bool bDockingWarning;
    bool bOn;
	
	public override void RegisterRPCs(HawkNetworkObject networkObject)
	{
		base.RegisterRPCs(networkObject);
		
		RPC_CLIENT_SET_DOCKING_WARNING = networkObject.RegisterRPC(ClientSetDockingWarning, RPCValidateMask.Server);
	}
	
	public override void NetworkStart(HawkNetworkObject networkObject)
	{
		base.NetworkStart(networkObject);
		
		SetPowerOn_Internal(false, bDockingWarning);
	}

    internal void StartLightSystem()
    {
        // Guards against subscribing the handlers more than once.
        if (bStartedSystem)
            return;
        
        bStartedSystem = true;

        foreach (SpaceRescueDungeonRoomPower roomPower in powerAffectingLights)
        {
            roomPower.onPoweredOn += OnPoweredOn;
        }
        
        CheckPower();
    }

    void OnPoweredOn(SpaceRescueDungeonRoomPower power)
    {
        CheckPower();
    }
    
    /// <summary>
    /// Returns at the first unpowered source. This path only ever turns the lights on, never off.
    /// </summary>
    void CheckPower()
    {
        foreach (SpaceRescueDungeonRoomPower roomPower in powerAffectingLights)
        {
            if (!roomPower.IsPoweredOn())
            {
                return;
            }
        }

        SetPowerOn_Internal(true, bDockingWarning);
    }

    internal void AddClosestPower(int closestPowerIndex, SpaceRescueDungeonRoomPower roomPower)
    {
        if (bStartedSystem)
        {
            Debug.LogError("You cannot AddClosestPower when you've already called StartLightSystem");
            return;
        }
        
        // Indexes 3, 1, 1, 2 leave the two sources at index 1; a larger index is ignored, and a
        // smaller one replaces the list.
        if (closestPowerIndex <= this.closestPowerIndex)
        {
            if (closestPowerIndex == this.closestPowerIndex)
            {
                powerAffectingLights.Add(roomPower);
            }
            else
            {
                // We found a new closest power, be gone other powers :)
                
                this.closestPowerIndex = closestPowerIndex;
                
                powerAffectingLights.Clear();
                
                powerAffectingLights.Add(roomPower);
            }
        }
    }

	void SetPowerOn_Internal(bool bOn, bool bDockingWarning)
    {
	    this.bOn = bOn;
	    
        // The warning hides both the on and off sets, but bOn is still stored, so clearing the
        // warning restores the correct state.
        if (bDockingWarning)
        {
            foreach (var lightOn in lightsOn)
            {
                lightOn.SetActive(false);
            }
	        
            foreach (var lightOff in lightsOff)
            {
                lightOff.SetActive(false);
            }
	        
            foreach (var dockingWarningLight in dockingWarningLights)
            {
                dockingWarningLight.SetActive(true);
            }
        }
        else
		{
			foreach (var lightOn in lightsOn)
			{
                lightOn.SetActive(bOn);
            }
			
			foreach (var lightOff in lightsOff)
			{
                lightOff.SetActive(!bOn);
            }
			
			foreach (var dockingWarningLight in dockingWarningLights)
			{
                dockingWarningLight.SetActive(false);
            }
		}
    }
	
	internal void ServerSetDockingWarning(bool bDockingWarning)
	{
		if (networkObject == null || !networkObject.IsServer())
			return;

		// Compares against the value the RPC handler last applied on this peer, so an unchanged
		// state sends nothing.
		if (this.bDockingWarning == bDockingWarning)
			return;
		
		networkObject.SendRPC(RPC_CLIENT_SET_DOCKING_WARNING, true, RPCRecievers.All, bDockingWarning);
	}

	void ClientSetDockingWarning(HawkNetReader reader, HawkRPCInfo info)
	{
		// The stored bOn is passed back in, so the power state under the warning is kept.
		bDockingWarning = reader.ReadBoolean();
		
		SetPowerOn_Internal(bOn, bDockingWarning);
	}
}
