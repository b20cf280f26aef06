/*
 * Drives a grabbable drill that snaps into the hand at a grip point chosen per hand. While it is
 * held, the server broadcasts a running state, and clients apply it to a looping clip and an FMOD
 * sound. A grab with no snap pending starts a coroutine that releases the hand, places the drill
 * against the hand's anchor after one physics step and grabs again. A grab during the snap ignores
 * arm colliders and, on the server, sends the running state. Running messages carry the server
 * timestep, so clients drop stale ones.
 */
using System.Collections;
using FMOD.Studio;
using FMODUnity;
using HawkNetworking;
using ModWobblyLife;
using UnityEngine;
using STOP_MODE = FMOD.Studio.STOP_MODE;

public class SpaceEarthDrill : HawkNetworkSubBehaviour, IGrabInteract, IModGrabbable
{
    private byte RPC_CLIENT_SET_RUNNING;

    [SerializeField]
    private Animation animation;

    [SerializeField]
    private AnimationClip runningClip;

    [SerializeField]
    private Transform lSnapTransform;

    [SerializeField]
    private Transform rSnapTransform;

    [SerializeField]
    [EventRef]
    private string runningSound;

    /// <summary>
    /// True while a hand holds the drill; IsGrabbable uses it to refuse a second hand.
    /// </summary>
    private bool bHolding;

    /// <summary>
    /// Highest timestep applied so far; messages at or below it are ignored.
    /// </summary>
    private ulong runningTimestep;

    private Coroutine snapCoroutine;

    private EventInstance runningInstance;

    public override void RegisterRPCs(HawkNetworkObject networkObject)
    {
        base.RegisterRPCs(networkObject);
        RPC_CLIENT_SET_RUNNING = networkObject.RegisterRPC((HawkNetworkObject.RPCCallback)ClientSetRunning, RPCValidateMask.Server);
    }

    private void OnDestroy()
    {
        if (runningInstance.isValid())
        {
            // Stops at once, unlike the fade-out used when running turns off, because the object
            // is being destroyed.
            runningInstance.stop(STOP_MODE.IMMEDIATE);
            runningInstance.release();
        }
    }

    private IEnumerator Snap(RagdollHandJoint handJoint, Transform snap)
    {
        // Dropping the grab first lets the drill be moved freely before the hand is attached at
        // the snap point.
        handJoint.ForceUngrab();
        if (!snap)
        {
            snap = base.transform;
        }
        yield return new WaitForFixedUpdate();
        Rigidbody rigidbody = GetComponent<Rigidbody>();
        if (snap && handJoint && rigidbody)
        {
            Vector3 position = handJoint.GetAnchorTransform().position;
            // Points the drill against the anchor's forward, tilted slightly upward by adding 0.2
            // of world up.
            rigidbody.transform.forward = -handJoint.GetAnchorTransform().forward + Vector3.up * 0.2f;
            rigidbody.rotation = rigidbody.transform.rotation;
            Vector3 snapOffset = snap.position - base.transform.position;
            // Places the body so the snap point, not the drill's origin, lands on the anchor. For
            // example, a snap 0.3 ahead of the origin puts the origin 0.3 behind the hand. The
            // offset is measured after the rotation above.
            rigidbody.transform.position = (rigidbody.position = position - snapOffset);
            // Zeroing both velocities stops motion from before the move from carrying on
            // afterwards.
            rigidbody.velocity = Vector3.zero;
            rigidbody.angularVelocity = Vector3.zero;
            // If ForceGrab reports back through OnPlayerArmGrab, that call still sees
            // snapCoroutine set and takes the running path, because the handle is cleared only
            // after this line.
            handJoint.ForceGrab(snap.gameObject, snap.transform.localPosition);
        }
        snapCoroutine = null;
    }

    public void OnPlayerArmGrab(PlayerCharacter character, RagdollHandJoint handJoint)
    {
        bHolding = true;
        if (snapCoroutine == null)
        {
            // Chooses the left or right grip point by comparing the grabbing joint with the body's
            // left hand.
            bool inLeftHand = character.GetPlayerBody().GetLeftHand() == handJoint;
            snapCoroutine = StartCoroutine(Snap(handJoint, inLeftHand ? lSnapTransform : rSnapTransform));
            return;
        }
        // Stops the holding arm from colliding with the drill's own colliders.
        handJoint.SetIgnoreUpperArmColliders(true, GetComponentsInChildren<Collider>());
        if (networkObject != null && networkObject.IsServer())
        {
            // Unlike the off message, this send passes an extra true, and the release clears
            // buffered messages for this RPC afterwards.
            networkObject.SendRPC(RPC_CLIENT_SET_RUNNING, true, RPCRecievers.AllClients, HawkNetworkManager.DefaultInstance.GetTimestep(), true);
        }
    }

    public void OnPlayerArmRelease(PlayerCharacter character, RagdollHandJoint handJoint)
    {
        bHolding = false;
        handJoint.SetIgnoreUpperArmColliders(false, GetComponentsInChildren<Collider>());
        if (networkObject != null && networkObject.IsServer())
        {
            // The off message carries a newer timestep. Buffered running messages are then
            // cleared, so no stored on state remains.
            networkObject.SendRPC(RPC_CLIENT_SET_RUNNING, RPCRecievers.AllClients, HawkNetworkManager.DefaultInstance.GetTimestep(), false);
            networkObject.ClearBuffered(RPC_CLIENT_SET_RUNNING);
        }
    }

    private void ClientSetRunning(HawkNetReader reader, HawkRPCInfo info)
    {
        ulong timestep = reader.ReadUInt64();
        // Equal or older timesteps are dropped, so an on that arrives late cannot undo a newer
        // off. Since the stored value starts at 0, the first message needs a timestep above 0.
        if (runningTimestep >= timestep)
        {
            return;
        }
        runningTimestep = timestep;
        // Read order matches the send: first the timestep, then the running flag.
        if (reader.ReadBoolean())
        {
            if (animation && runningClip)
            {
                animation.Play(runningClip.name);
            }
            // Keeps at most one sound instance; a repeated on leaves the playing sound alone.
            if (!runningInstance.isValid() && !string.IsNullOrEmpty(runningSound))
            {
                runningInstance = RuntimeManager.CreateInstance(runningSound);
                RuntimeManager.AttachInstanceToGameObject(runningInstance, base.transform);
                runningInstance.start();
            }
        }
        else
        {
            if (runningInstance.isValid())
            {
                runningInstance.stop(STOP_MODE.ALLOWFADEOUT);
                runningInstance.release();
                // Clearing the handle makes isValid false, so the next on creates a fresh
                // instance.
                runningInstance.clearHandle();
            }
            if (animation)
            {
                animation.Stop();
            }
        }
    }

    public bool IsGrabbable()
    {
        return !bHolding;
    }
}
