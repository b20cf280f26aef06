/*
 * Handles a wall of holes. Each hole is a serializable plain object with its own trigger,
 * animation and one-shot sound. NetworkStart gives each hole its array index and a shared
 * callback. When a solid collider enters, a hole reports its index at most once every half second.
 * The server sends the index to the other peers and plays the hole locally; clients play it when
 * they receive the index. OnDestroy unhooks every hole.
 */
using FMODUnity;
using HawkNetworking;
using System;
using UnityEngine;

[Serializable]
internal class SpacePlayAreaHolesWallHole
{
    private event Action<byte> onHoleTriggered;

    [SerializeField] private ColliderTriggerEvent colliderTrigger;
    [SerializeField] private Animation animation;
    [SerializeField] private AnimationClip clip;

    [SerializeField, EventRef] private string oneshot3D;
    [SerializeField] private SoundRoomData soundRoom;

    private byte holeIndex;

    private bool bInit;

    private float timeSinceLastTrigger = 0.0f;

    public void Init(byte holeIndex, Action<byte> onHoleTriggered)
    {
        // Guards against registering the trigger listener twice if Init is called again.
        if (bInit)
        {
            return;
        }

        bInit = true;
        this.onHoleTriggered = onHoleTriggered;
        this.holeIndex = holeIndex;

        colliderTrigger.onTriggerEnter.AddListener(OnColliderTriggerEnter);
    }

    public void Destroy()
    {
        // The listener is removed only if Init added it.
        if (bInit)
        {
            colliderTrigger.onTriggerEnter.RemoveListener(OnColliderTriggerEnter);
        }
        onHoleTriggered = null;
        colliderTrigger = null;
    }

    private void OnColliderTriggerEnter(ColliderTriggerEvent triggerEvent, Collider collider)
    {
        if (collider.isTrigger)
        {
            return;
        }

        // A hit at 3.2 s fires, one at 3.6 s is ignored, and one at 3.8 s fires. Because the timer
        // starts at 0, nothing fires before 0.5 s of game time.
        if (Time.time - timeSinceLastTrigger > 0.5f)
        {
            timeSinceLastTrigger = Time.time;
            onHoleTriggered?.Invoke(this.holeIndex);
        }
    }

    public void TriggerAnimation()
    {
        if (animation && clip)
        {
            animation.Play(clip.name);
        }
        if (!string.IsNullOrEmpty(oneshot3D) && colliderTrigger)
        {
            // Plays at the trigger's position, so the sound comes from the hole that was hit.
            WobblySoundRoomManager.PlayOneShot(soundRoom, oneshot3D, colliderTrigger.transform.position);
        }
    }
}

public class SpacePlayAreaHolesWall : HawkNetworkBehaviour
{
    private byte RPC_CLIENT_TRIGGER_HOLE;

    [SerializeField] private SpacePlayAreaHolesWallHole[] holes;

    protected override void RegisterRPCs(HawkNetworkObject networkObject)
    {
        base.RegisterRPCs(networkObject);

        RPC_CLIENT_TRIGGER_HOLE = networkObject.RegisterRPC(ClientTriggerHole, RPCValidateMask.Server);
    }

    protected override void NetworkStart(HawkNetworkObject networkObject)
    {
        base.NetworkStart(networkObject);

        // One delegate shared by every hole; the byte argument tells which hole fired.
        var onHoleTriggered = new Action<byte>(OnHoleTriggered);
        for (int i = 0; i < holes.Length; i++)
        {
            holes[i].Init((byte)i, onHoleTriggered);
        }
    }

    private void OnHoleTriggered(byte holeIndex)
    {
        if (networkObject != null && networkObject.IsServer())
        {
            // Sent to the other peers only, because the next line plays the hole on the server
            // itself.
            networkObject.SendRPC(RPC_CLIENT_TRIGGER_HOLE, RPCRecievers.Others, holeIndex);

            OnHoleTriggered_Internal(holeIndex);
        }
    }

    private void OnHoleTriggered_Internal(byte holeIndex)
    {
        if (holes.Length == 0)
        {
            return;
        }

        // The index can come from the network, so anything outside the array is ignored.
        if (holeIndex >= holes.Length)
        {
            return;
        }

        holes[holeIndex].TriggerAnimation();
    }

    private void ClientTriggerHole(HawkNetReader reader, in HawkRPCInfo info)
    {
        // Reads the single byte the server sent.
        byte holeIndex = reader.ReadByte();

        OnHoleTriggered_Internal(holeIndex);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        for (int i = 0; i < holes.Length; i++)
        {
            // Detaches each hole's listener before the array is dropped.
            holes[i].Destroy();
        }

        holes = null;
    }
}
