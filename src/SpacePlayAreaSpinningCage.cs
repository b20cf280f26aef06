/*
 * Turns the object's rigidbody on the server and keeps a 3D sound in step on clients through an
 * RPC carrying a start/stop flag. NetworkStart starts turning when bAutoRun is set.
 * ServerStartPlatform and ServerStopPlatform switch the turning on and off on the server, and
 * stopping sends the stop flag. Clients create at most one sound instance at the object's
 * position. On a stop message they trigger its cue and release it; on destroy they stop it at
 * once.
 */
using FMOD.Studio;
using FMODUnity;
using HawkNetworking;
using System.Collections;
using UnityEngine;

public class SpacePlayAreaSpinningCage : HawkNetworkBehaviour
{
    private byte RPC_CLIENT_STARTSTOP_SOUND;

    [SerializeField] private bool bAutoRun = true;
    [SerializeField] private float speed = 5.0f;

    [SerializeField] private SoundRoomData soundRoom;
    [SerializeField, EventRef] private string sound;

    private EventInstance eventInstance;

    private Coroutine serverFixedUpdateCoroutine;

    protected override void RegisterRPCs(HawkNetworkObject networkObject)
    {
        base.RegisterRPCs(networkObject);

        RPC_CLIENT_STARTSTOP_SOUND = networkObject.RegisterRPC(ClientStartStopSound);
    }

    protected override void NetworkStart(HawkNetworkObject networkObject)
    {
        base.NetworkStart(networkObject);

        if (bAutoRun && networkObject.IsServer() && serverFixedUpdateCoroutine == null)
        {
            serverFixedUpdateCoroutine = StartCoroutine(ServerFixedUpdate());
        }
    }

    public void ServerStartPlatform()
    {
        // The flag is stored on every peer, so a later NetworkStart on the server respects it.
        bAutoRun = true;
        if (networkObject == null || !networkObject.IsServer())
        {
            return;
        }

        if (serverFixedUpdateCoroutine == null)
        {
            serverFixedUpdateCoroutine = StartCoroutine(ServerFixedUpdate());
        }
    }

    public void ServerStopPlatform()
    {
        bAutoRun = false;
        if (networkObject == null || !networkObject.IsServer())
        {
            return;
        }

        if (serverFixedUpdateCoroutine != null)
        {
            StopCoroutine(serverFixedUpdateCoroutine);
            serverFixedUpdateCoroutine = null;

            // The stop message is sent only when this peer's own sound instance exists, which
            // depends on this peer having handled the start message.
            if (eventInstance.isValid())
            {
                // Clears buffered messages for this RPC before sending the stop.
                networkObject.ClearBuffered(RPC_CLIENT_STARTSTOP_SOUND);
                networkObject.SendRPC(RPC_CLIENT_STARTSTOP_SOUND, RPCRecievers.AllClients, false);
            }
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        if (eventInstance.isValid())
        {
            // Unlike the cue path, destruction cuts the sound off at once.
            eventInstance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);

            WobblySoundRoomManager.ReleaseInstance(soundRoom, eventInstance);
        }
    }

    private IEnumerator ServerFixedUpdate()
    {
        var fixedUpdate = new WaitForFixedUpdate();
        var rigidbody = GetComponent<Rigidbody>();
        // Without a Rigidbody nothing is sent and the coroutine ends at once. Its handle stays
        // set, so ServerStartPlatform will not start another.
        if (rigidbody)
        {
            networkObject.SendRPC(RPC_CLIENT_STARTSTOP_SOUND, RPCRecievers.AllClients, true);
            for (; ; )
            {
                yield return fixedUpdate;

                // AngleAxis takes degrees: with speed 5 and a 0.02 s step the cage turns 0.1° per
                // step, 5° per second.
                Quaternion rotDelta = Quaternion.AngleAxis(Time.fixedDeltaTime * speed, Vector3.up);

                // Multiplying on the right applies the step about the body's own up axis.
                rigidbody.MoveRotation(rigidbody.rotation * rotDelta);
            }
        }
    }

    private void ClientStartStopSound(HawkNetReader reader, in HawkRPCInfo info)
    {
        bool start = reader.ReadBoolean();
        if (start)
        {
            // Skips creation if an instance already exists, so a repeated start does not stack
            // sounds.
            if (!string.IsNullOrEmpty(sound) && !eventInstance.isValid())
            {
                eventInstance = WobblySoundRoomManager.CreateInstance(soundRoom, sound, 1.0f);
                eventInstance.set3DAttributes(RuntimeUtils.To3DAttributes(transform.position));
                eventInstance.start();
            }
        }
        else
        {
            if (eventInstance.isValid())
            {
                // The cue lets the event move past its sustain point and finish, rather than
                // stopping it dead.
                eventInstance.triggerCue();
                WobblySoundRoomManager.ReleaseInstance(soundRoom, eventInstance);
                // Clearing the handle makes isValid false, so a later start creates a new
                // instance.
                eventInstance.clearHandle();
            }
        }
    }
}
