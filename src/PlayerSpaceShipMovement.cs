using System;
using HawkNetworking;
using UnityEngine;

/// <summary>
/// Flies a space ship on the server from its driver's input: the nose turns toward the camera
/// heading, the throttle pushes along the nose up to the top speed, and boosting raises the top
/// speed. With the gears down the ship settles to a stop, and a warp carries it along its nose.
/// </summary>
public class PlayerSpaceShipMovement : HawkNetworkSubBehaviour
{
    public struct VehicleUpdateInfo
    {
        public bool bAccelerating;
        public bool bBoosting;
        public bool bGearsDown;
    }

    /// <summary>
    /// Full throttle held this long boosts too, on ships that allow it.
    /// </summary>
    private const float HoldingAccelerationBoostSeconds = 2f;

    [SerializeField]
    private float accelerationForce = 20f;

    [SerializeField]
    private float topSpeed = 15f;

    [SerializeField]
    private float boostMultiplier = 2f;

    [SerializeField]
    private float turnStrength = 3f;

    [SerializeField]
    private bool bGearsDownOnStart = true;

    protected PlayerVehicle playerVehicle;
    protected PlayerSpaceShipWarp shipWarp;
    protected Rigidbody rigidbody;

    private byte RPC_CLIENT_SET_GEARS_DOWN;

    private VehicleUpdateInfo updateInfo;
    private PlayerVehicleInput<SpaceShipInput> shipInput;
    private bool bPlayerInputEnabled = true;
    private float timeSinceFullThrottle;
    private float raceBoostMultiplier = 1f;
    private float raceBoostEndTime;

    public event Action<PlayerSpaceShipMovement, bool> onGearsDownChanged;

    public override void RegisterRPCs(HawkNetworkObject networkObject)
    {
        base.RegisterRPCs(networkObject);

        RPC_CLIENT_SET_GEARS_DOWN = networkObject.RegisterRPC(ClientSetGearsDown, RPCValidateMask.Server);
    }

    public override void NetworkStart(HawkNetworkObject networkObject)
    {
        base.NetworkStart(networkObject);

        playerVehicle = GetComponentInParent<PlayerVehicle>();
        shipWarp = GetComponent<PlayerSpaceShipWarp>();
        rigidbody = GetComponent<Rigidbody>();
        shipInput = GetComponent<PlayerVehicleInput<SpaceShipInput>>();
        updateInfo.bGearsDown = bGearsDownOnStart;
    }

    private void FixedUpdate()
    {
        // While the player's input is off, whoever turned it off drives the ship.
        if (networkObject == null || !networkObject.IsServer() || !bPlayerInputEnabled)
        {
            return;
        }

        bool bHasDriver = playerVehicle && playerVehicle.GetDriverPlayerController();
        SpaceShipInput input = shipInput ? shipInput.GetLatestInput() : default;
        ServerSimulateMovement(input, bHasDriver);
    }

    internal virtual void ServerSimulateMovement(SpaceShipInput input, bool bInputEnabled,
        bool bOnlySimulateRotationWhenInputDisabled = false, float? eulerZTargetOverride = null)
    {
        if (!rigidbody)
        {
            return;
        }

        if (!bInputEnabled)
        {
            // With no pilot the ship holds the heading it has.
            input.ResetInput();
            input.cameraX = transform.eulerAngles.x;
            input.cameraY = transform.eulerAngles.y;
        }

        bool bAccelerating = !updateInfo.bGearsDown && input.acceleration > 0f;
        if (!bAccelerating || input.acceleration < 1f)
        {
            timeSinceFullThrottle = Time.time;
        }

        bool bHoldingBoost = IsAllowedToUseHoldingAccelerationBoost() && Time.time - timeSinceFullThrottle >= HoldingAccelerationBoostSeconds;
        updateInfo.bAccelerating = bAccelerating;
        updateInfo.bBoosting = bAccelerating && (input.bBoost || bHoldingBoost);

        // The roll levels out unless the caller asks for another.
        Quaternion targetRotation = Quaternion.Euler(input.cameraX, input.cameraY, eulerZTargetOverride ?? 0f);
        rigidbody.AddTorque(HawkMathUtils.ComputeTorque(rigidbody, targetRotation, turnStrength));

        if (!bInputEnabled && bOnlySimulateRotationWhenInputDisabled)
        {
            return;
        }

        float speed = rigidbody.velocity.magnitude;
        float maxSpeed = GetTopSpeed();
        if (shipWarp && shipWarp.IsWarping())
        {
            // A warp carries the ship along its nose, throttle or not.
            rigidbody.velocity = transform.forward * Mathf.Max(speed, PlayerSpaceShipWarp.MaxTopSpeedWarp, maxSpeed);
            return;
        }

        if (bAccelerating)
        {
            rigidbody.AddForce(transform.forward * (input.acceleration * accelerationForce), ForceMode.Acceleration);
        }

        // Past the top speed, or off the throttle, the ship slows as fast as it speeds up.
        speed = rigidbody.velocity.magnitude;
        float targetSpeed = bAccelerating ? Mathf.Min(speed, maxSpeed) : 0f;
        if (speed > targetSpeed)
        {
            rigidbody.velocity = rigidbody.velocity.normalized * Mathf.MoveTowards(speed, targetSpeed, accelerationForce * Time.fixedDeltaTime);
        }
    }

    private float GetTopSpeed()
    {
        float speed = topSpeed;
        if (updateInfo.bBoosting)
        {
            speed *= boostMultiplier;
        }

        if (Time.time < raceBoostEndTime)
        {
            speed *= raceBoostMultiplier;
        }

        return speed;
    }

    public virtual bool IsAllowedToUseHoldingAccelerationBoost()
    {
        return true;
    }

    public bool IsBoosting()
    {
        return updateInfo.bBoosting;
    }

    public VehicleUpdateInfo GetVehicleUpdateInfo()
    {
        return updateInfo;
    }

    public float GetVehicleSpeed()
    {
        return rigidbody ? rigidbody.velocity.magnitude : 0f;
    }

    public bool HasLanded()
    {
        return updateInfo.bGearsDown && GetVehicleSpeed() < 0.5f;
    }

    public void SetPlayerInputEnabled(bool bEnabled)
    {
        bPlayerInputEnabled = bEnabled;
    }

    /// <summary>
    /// Raises the top speed by speedMul for duration seconds and sends the ship off at it.
    /// </summary>
    public void ServerShipRaceBoost(float speedMul, float duration)
    {
        if (networkObject == null || !networkObject.IsServer() || !rigidbody)
        {
            return;
        }

        raceBoostMultiplier = speedMul;
        raceBoostEndTime = Time.time + duration;
        rigidbody.velocity = transform.forward * Mathf.Max(GetVehicleSpeed(), topSpeed * speedMul);
    }

    public void ServerSetGearsDown(bool bGearsDown)
    {
        if (networkObject == null || !networkObject.IsServer() || updateInfo.bGearsDown == bGearsDown)
        {
            return;
        }

        networkObject.SendRPC(RPC_CLIENT_SET_GEARS_DOWN, RPCRecievers.All, bGearsDown);
    }

    private void ClientSetGearsDown(HawkNetReader reader, HawkRPCInfo info)
    {
        bool bGearsDown = reader.ReadBoolean();
        if (updateInfo.bGearsDown == bGearsDown)
        {
            return;
        }

        updateInfo.bGearsDown = bGearsDown;
        onGearsDownChanged?.Invoke(this, bGearsDown);
    }
}
