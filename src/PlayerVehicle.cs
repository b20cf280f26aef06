using System;
using System.Collections.Generic;
using FMODUnity;
using HawkNetworking;
using UnityEngine;

/// <summary>
/// A vehicle that players drive. The driver is whoever its ActionEnterExitInteract seats at the
/// wheel. The vehicle belongs to the player whose machine owns it; it can be switched on and off,
/// and callers can hold its movement or its destruction off, each under its own key.
/// </summary>
public class PlayerVehicle : HawkNetworkBehaviour, IVehicle
{
    [SerializeField]
    private float optimizationRadius = 5f;

    [SerializeField]
    [EventRef]
    private string engineIgnitionSound;

    private byte RPC_CLIENT_SET_VEHICLE_ENABLED;

    private ActionEnterExitInteract driverSeat;
    private PlayerController driverPlayerController;
    private bool bVehicleEnabled;
    private readonly List<object> lockMovementKeys = new List<object>();
    private readonly List<object> indestructableKeys = new List<object>();

    public event Action<bool> onVehicleEnabledChanged;
    public event Action<ActionEnterExitInteract, PlayerController, PlayerController> onPlayerDriverChanged;

    protected override void RegisterRPCs(HawkNetworkObject networkObject)
    {
        base.RegisterRPCs(networkObject);

        RPC_CLIENT_SET_VEHICLE_ENABLED = networkObject.RegisterRPC(ClientSetVehicleEnabled, RPCValidateMask.Server);
    }

    protected override void NetworkStart(HawkNetworkObject networkObject)
    {
        base.NetworkStart(networkObject);

        // The first seat found is the driver's; whoever sits first in it drives.
        driverSeat = GetComponentInChildren<ActionEnterExitInteract>();
        if (driverSeat)
        {
            driverSeat.onPlayerEntered += OnDriverSeatChanged;
            driverSeat.onPlayerExited += OnDriverSeatChanged;
        }
    }

    private void OnDriverSeatChanged(PlayerController playerController)
    {
        PlayerController currentDriver = driverSeat.GetDriverController();
        if (currentDriver != driverPlayerController)
        {
            OnPlayerDriverChanged(driverSeat, driverPlayerController, currentDriver);
        }
    }

    protected virtual void OnPlayerDriverChanged(ActionEnterExitInteract actionInteract, PlayerController previousDriver, PlayerController currentDriver)
    {
        driverPlayerController = currentDriver;

        // A local driver's camera follows the vehicle while they drive it.
        CameraFocus cameraFocus = GetComponentInChildren<CameraFocus>();
        if (previousDriver && previousDriver.IsLocal() && cameraFocus && previousDriver.GetCurrentCameraFocus() == cameraFocus)
        {
            previousDriver.SetOwnerCameraFocusPlayer();
        }

        if (currentDriver && currentDriver.IsLocal() && cameraFocus)
        {
            currentDriver.SetOwnerCameraFocus(cameraFocus, true);
        }

        onPlayerDriverChanged?.Invoke(actionInteract, previousDriver, currentDriver);
    }

    public PlayerController GetDriverPlayerController()
    {
        return driverPlayerController;
    }

    public void SetVehicleEnabled(bool bVehicleEnabled, bool bBypassEngineIgnition)
    {
        SetVehicleEnabled(bVehicleEnabled, bBypassEngineIgnition, true);
    }

    /// <summary>
    /// Switching on plays the ignition unless bypassed. The server sends the new state to everyone
    /// when bSendToPeers; otherwise it changes here only.
    /// </summary>
    public void SetVehicleEnabled(bool bVehicleEnabled, bool bBypassEngineIgnition, bool bSendToPeers)
    {
        if (bVehicleEnabled && !this.bVehicleEnabled && !bBypassEngineIgnition && !string.IsNullOrEmpty(engineIgnitionSound))
        {
            RuntimeManager.PlayOneShotAttached(engineIgnitionSound, gameObject);
        }

        if (bSendToPeers && networkObject != null && networkObject.IsServer())
        {
            networkObject.SendRPC(RPC_CLIENT_SET_VEHICLE_ENABLED, RPCRecievers.All, bVehicleEnabled);
            return;
        }

        ApplyVehicleEnabled(bVehicleEnabled);
    }

    private void ClientSetVehicleEnabled(HawkNetReader reader, HawkRPCInfo info)
    {
        ApplyVehicleEnabled(reader.ReadBoolean());
    }

    private void ApplyVehicleEnabled(bool bVehicleEnabled)
    {
        if (this.bVehicleEnabled == bVehicleEnabled)
        {
            return;
        }

        this.bVehicleEnabled = bVehicleEnabled;
        onVehicleEnabledChanged?.Invoke(bVehicleEnabled);
    }

    public bool IsVehicleEnabled()
    {
        return bVehicleEnabled;
    }

    /// <summary>
    /// How far around the vehicle must be kept clear and loaded for it.
    /// </summary>
    public float GetOptimizationRadius()
    {
        return optimizationRadius;
    }

    public PlayerVehicleCustomizeBase GetVehicleCustomize()
    {
        return GetComponentInParent<PlayerVehicleCustomizeBase>();
    }

    public bool IsPersonalVehicle(PlayerController playerController)
    {
        return playerController && playerController.networkObject != null && networkObject != null
            && playerController.networkObject.GetOwner() == networkObject.GetOwner();
    }

    public bool IsDriverTheOwner()
    {
        return IsPersonalVehicle(driverPlayerController);
    }

    /// <summary>
    /// While any key holds it, the vehicle's body stays where it is.
    /// </summary>
    public void SetLockMovement(object key, bool bLockMovement)
    {
        SetKey(lockMovementKeys, key, bLockMovement);

        Rigidbody rigidbody = GetComponent<Rigidbody>();
        if (rigidbody)
        {
            rigidbody.isKinematic = lockMovementKeys.Count > 0;
            rigidbody.velocity = Vector3.zero;
            rigidbody.angularVelocity = Vector3.zero;
        }
    }

    /// <summary>
    /// While any key holds it, the vehicle is not to be destroyed.
    /// </summary>
    public void SetIndestructable(object key, bool bIndestructable)
    {
        SetKey(indestructableKeys, key, bIndestructable);
    }

    /// <summary>
    /// Removes the vehicle, for every peer when it is networked, unless a key holds it.
    /// </summary>
    public void DestroyGameObject()
    {
        if (indestructableKeys.Count > 0)
            return;

        if (networkObject != null)
            networkObject.Destroy();
        else
            Destroy(gameObject);
    }

    private static void SetKey(List<object> keys, object key, bool bSet)
    {
        if (bSet && !keys.Contains(key))
        {
            keys.Add(key);
        }
        else if (!bSet)
        {
            keys.Remove(key);
        }
    }
}
