/*
 * Plays a looping movement sound on a gravity-driven block while it slides. Each change of gravity
 * area starts, on the server, a watcher that waits two physics steps and, if the rigidbody is
 * awake, broadcasts moving=true. The watcher then polls every physics step until the block stops.
 * The stop is broadcast either by that watcher or, when a stop trigger is assigned, by that
 * trigger when the block itself enters it. Every peer creates the sound instance on true, and on
 * false lets it finish and releases it.
 */
using FMOD.Studio;
using FMODUnity;
using HawkNetworking;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(GravityRigidbody))]
public class AlienSecretGravityPuzzleMovingBlock : HawkNetworkSubBehaviour {
    byte RPC_CLIENT_SET_MOVING;

    [SerializeField, EventRef]
    string loopSound = "event:/Objects_Space/AlienTestsMission/Objects_Space_AlienTests_GravityPuzzle_PlatformMove";

    [SerializeField]
    ColliderTriggerEvent stopSoundColliderTrigger;

    GravityRigidbody gravityRigidbody;
    /// <summary>
    /// Non-null while a watcher runs; further gravity changes during that time start no second one.
    /// </summary>
    Coroutine movingUpdateCoroutine;
    EventInstance loopInstance;

    void Awake() {
        gravityRigidbody = GetComponent<GravityRigidbody>();
        gravityRigidbody.onCurrentGravityAreaChanged += OnCurrentGravityAreaChanged;
    }

    public override void NetworkStart(HawkNetworkObject networkObject) {
        base.NetworkStart(networkObject);
        if (stopSoundColliderTrigger) {
            stopSoundColliderTrigger.onTriggerEnter.AddListener(OnStopSoundTriggerEnter);
        }
    }

    private void OnStopSoundTriggerEnter(ColliderTriggerEvent triggerEvent, Collider collider) {
        HawkNetworkBehaviour component = collider.GetComponentInParent<HawkNetworkBehaviour>();
        // Only this block's own behaviour counts, and only while a loop is playing on this peer.
        if (networkObject != null && component == networkObject.GetNetworkBehaviour() && loopInstance.isValid()) {
            networkObject.SendRPC(RPC_CLIENT_SET_MOVING, RPCRecievers.All, false);
        }
    }

    private void OnDestroy() {
        if (loopInstance.isValid()) {
            // Destruction stops the loop at once instead of letting it play out.
            loopInstance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
            loopInstance.release();
        }
    }

    public override void RegisterRPCs(HawkNetworkObject networkObject) {
        base.RegisterRPCs(networkObject);

        RPC_CLIENT_SET_MOVING = networkObject.RegisterRPC(ClientSetMoving, RPCValidateMask.Server);
    }

    void OnCurrentGravityAreaChanged(GravityRigidbody gravityRigidbody, BaseGravityArea gravityArea) {
        if (movingUpdateCoroutine == null) {
            movingUpdateCoroutine = StartCoroutine(MovingUpdate());
        }
    }

    IEnumerator MovingUpdate() {
        if (networkObject != null && networkObject.IsServer()) {
            WaitForFixedUpdate wait = new WaitForFixedUpdate();
            // The sleep check waits two physics steps after the gravity change.
            yield return wait;
            yield return wait;


            if (!gravityRigidbody.GetRigidbody().IsSleeping()) {
                networkObject.SendRPC(RPC_CLIENT_SET_MOVING, RPCRecievers.All, true);
                Vector3 previousPos = gravityRigidbody.GetRigidbody().position;
                yield return wait;
                // Ends when a step moves the block less than 0.001 units, because the squared
                // distance is then below 1e-6; e.g. a step of 0.0005 gives 2.5e-7 and ends the
                // loop.
                while ((previousPos - gravityRigidbody.GetRigidbody().position).sqrMagnitude >= 1e-06f) {
                    previousPos = gravityRigidbody.GetRigidbody().position;
                    yield return wait;
                }

                // With a stop trigger assigned, that trigger ends the sound instead.
                if (!stopSoundColliderTrigger) {
                    networkObject.SendRPC(RPC_CLIENT_SET_MOVING, RPCRecievers.All, false);
                }
            }
        }

        movingUpdateCoroutine = null;
    }

    void ClientSetMoving(HawkNetReader reader, HawkRPCInfo info) {
        bool bIsMoving = reader.ReadBoolean();
        if (bIsMoving) {
            if (!loopInstance.isValid() && !string.IsNullOrEmpty(loopSound)) {
                loopInstance = RuntimeManager.CreateInstance(loopSound);
                RuntimeManager.AttachInstanceToGameObject(loopInstance, transform);
                loopInstance.start();
            }
        } else {
            if (loopInstance.isValid()) {
                // triggerCue lets the event move past its sustain point; the handle is then
                // released and cleared so the next move creates a fresh instance.
                loopInstance.triggerCue();
                loopInstance.release();
                loopInstance.clearHandle();
            }
        }
    }
}
