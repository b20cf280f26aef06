using UnityEngine;
using HawkNetworking;
using System;
using FMODUnity;

/// <summary>
/// The server picks random times to play the disrupt animation on every player; animation events on
/// that clip open and close the stun window.
/// </summary>
class SpaceShipRaceJobDisruptor : HawkNetworkBehaviour
{
    [SerializeField]
    private float triggerMinSeconds = 5.0f;

    [SerializeField]
    private float triggerMaxSeconds = 10.0f;

    [SerializeField]
    private float stunSeconds = 5.0f;
    
    [SerializeField, EventRef]
    private string fxSound = "event:/Impacts/Impacts_Space_Shipwreck_EngineCore_Explosion";

    [SerializeField]
    private bool bOverrideJob = false;

    [SerializeField]
    private VehicleTriggerEvent vehicleTrigger;

    [SerializeField]
    private Animation animation;

    [SerializeField]
    private AnimationClip disruptClip;

    // RPCs
    byte RPC_CLIENT_TRIGGER_ANIMATION;

    float timeSinceDisruptAnim = 0.0f;
    float triggerSeconds = 0.0f;
    bool bDistruptionActive = false;

    protected override void RegisterRPCs(HawkNetworkObject networkObject)
    {
        // Load the RPCs
        base.RegisterRPCs(networkObject);
        RPC_CLIENT_TRIGGER_ANIMATION = networkObject.RegisterRPC(ClientTriggerAnimation, RPCValidateMask.Server);
    }
    protected override void NetworkStart(HawkNetworkObject networkObject)
    {
        base.NetworkStart(networkObject);
        // Starting the timer now makes the first disruption wait one random delay instead of
        // firing at once.
        timeSinceDisruptAnim = Time.time;
        // Only run on the server side
        enabled = networkObject.IsServer();

        // Get random seconds
        triggerSeconds = UnityEngine.Random.Range(triggerMinSeconds, triggerMaxSeconds);

        // If we have a vehicle trigger, bind the event so that we disrupt vehicles that enter our event
        if (vehicleTrigger)
            vehicleTrigger.onVehicleEntered += OnVehicleEntered;
    }

    /// <summary>
    /// Covers vehicles entering mid-disruption; those already inside are stunned when it starts.
    /// </summary>
    void OnVehicleEntered(PlayerVehicle vehicle)
    {
        // If we have an active disruption
        if (bDistruptionActive)
            // Disrupt new vehicles that enter
            DisruptVehicle(vehicle);
    }

    // We're animation controlled, so start the disruption
    void AnimationEvent_StartDisruption()
    {
        // There's a disruption
        bDistruptionActive = true;

        // If we have a vehicle trigger
        if (vehicleTrigger)
        {
            // For all vehicles that already entered, disrupt them
            foreach (var vehicle in vehicleTrigger.GetVehicles())
            {
                // Disrupt them
                DisruptVehicle(vehicle);
            }
        }
    }

    // We're animation controlled, so stop the disruption
    void AnimationEvent_StopDisruption()
    {
        // There's no disruption
        bDistruptionActive = false;
    }

    // We're animation controlled, so play the sound
    void AnimationEvent_PlayDistruptionSound()
    {
        // An empty event path plays no sound.
        if (!String.IsNullOrEmpty(fxSound))
            RuntimeManager.PlayOneShot(fxSound, transform.position);
    }

    /// <summary>
    /// Vehicles without a driver or without PlayerSpaceShipStun are left alone.
    /// </summary>
    void DisruptVehicle(PlayerVehicle vehicle)
    {
        // If there's a vehicle and a driver
        if (vehicle && vehicle && vehicle.GetDriverPlayerController())
        {
            // Try to get the stun component
            var stun = vehicle.GetComponent<PlayerSpaceShipStun>();
            if (stun)
            {
                // Calculate push direction
                Vector3 dir = vehicle.transform.position - transform.position;

                // Stun the vehicle after disrupting it
                stun.ServerStun(dir, stunSeconds);
            }
        }
    }

    private void Update()
    {
        // If no network
        if (networkObject == null || !networkObject.IsServer())
            // Ignore it
            return;

        // If enough seconds have passed
        if (Time.time - timeSinceDisruptAnim >= triggerSeconds)
        {
            // Update time
            timeSinceDisruptAnim = Time.time;

            // Pick the random delay until the next disruption
            triggerSeconds = UnityEngine.Random.Range(triggerMinSeconds, triggerMaxSeconds);

            // Send RPC to players
            networkObject.SendRPCUnreliable(RPC_CLIENT_TRIGGER_ANIMATION, RPCRecievers.All);
        }
    }

    void ClientTriggerAnimation(HawkNetReader reader, HawkRPCInfo info)
    {
        // Play the animation
        if (animation && disruptClip)
            animation.Play(disruptClip.name);
    }
}
