using System;
using System.Collections.Generic;
using HawkNetworking;
using UnityEngine;

/// <summary>
/// An NPC guard's eyes. On the server the spook-o-meter fills while a player is within
/// detectionRadius and viewAngle of the guard's forward, and drains when none is; empty is CLEAR,
/// part full SEARCHING, full Aggressive. A mode change goes to every peer.
/// </summary>
public class PlayerNPCDetection : HawkNetworkSubBehaviour
{
    public enum PlayerNPCDetectionIconMode : byte
    {
        CLEAR,
        SEARCHING,
        Aggressive
    }

    public event Action<PlayerNPCDetection, PlayerNPCDetectionIconMode> onDetectionModeChanged;

    /// <summary>
    /// Server only: the new mode and what caused it (null when the guard saw it itself).
    /// </summary>
    public event Action<PlayerNPCDetection, PlayerNPCDetectionIconMode, object> onServerDetectionModeChanged;

    [SerializeField] private Transform iconBillboard;
    [SerializeField] private float detectionRadius = 10f;
    [SerializeField] private float viewAngle = 60f;
    [SerializeField] private float spookPerSecond = 0.5f;
    [SerializeField] private float calmPerSecond = 0.25f;

    private byte RPC_CLIENT_SET_MODE;

    private float spookOMeter;
    private PlayerNPCDetectionIconMode detectionMode;
    private List<PlayerController> detectedControllers = new List<PlayerController>();

    public override void RegisterRPCs(HawkNetworkObject networkObject)
    {
        base.RegisterRPCs(networkObject);

        RPC_CLIENT_SET_MODE = networkObject.RegisterRPC(ClientSetMode, RPCValidateMask.Server);
    }

    private void Update()
    {
        if (networkObject == null || !networkObject.IsServer())
            return;

        detectedControllers.Clear();
        foreach (var playerCharacter in FindObjectsOfType<PlayerCharacter>())
        {
            var controller = playerCharacter.GetPlayerController();
            if (controller && CanSee(playerCharacter.GetPlayerPosition()))
                detectedControllers.Add(controller);
        }

        float rate = detectedControllers.Count > 0 ? spookPerSecond : -calmPerSecond;
        SetSpookOMeter(spookOMeter + rate * Time.deltaTime, true, null);
    }

    private bool CanSee(Vector3 position)
    {
        Vector3 toPlayer = position - transform.position;
        return toPlayer.magnitude <= detectionRadius && Vector3.Angle(transform.forward, toPlayer) <= viewAngle;
    }

    public PlayerNPCDetectionIconMode GetDetectionIconMode()
    {
        return detectionMode;
    }

    /// <summary>
    /// The players the guard saw on its last look.
    /// </summary>
    public List<PlayerController> GetDetectedControllers()
    {
        return detectedControllers;
    }

    public Transform GetIconBillboard()
    {
        return iconBillboard ? iconBillboard : transform;
    }

    /// <summary>
    /// Sets the meter (0 to 1) on the server. The mode follows and reaches every peer; with bNotify
    /// the server's listeners hear the change too, with reason as its cause.
    /// </summary>
    public void ServerSetSpookOMeter(float value, bool bNotify, object reason)
    {
        if (networkObject == null || !networkObject.IsServer())
            return;

        SetSpookOMeter(value, bNotify, reason);
    }

    private void SetSpookOMeter(float value, bool bNotify, object reason)
    {
        spookOMeter = Mathf.Clamp01(value);

        var mode = spookOMeter >= 1f ? PlayerNPCDetectionIconMode.Aggressive
            : spookOMeter > 0f ? PlayerNPCDetectionIconMode.SEARCHING
            : PlayerNPCDetectionIconMode.CLEAR;
        if (mode == detectionMode)
            return;

        networkObject.SendRPC(RPC_CLIENT_SET_MODE, RPCRecievers.All, (byte)mode);
        if (bNotify)
            onServerDetectionModeChanged?.Invoke(this, mode, reason);
    }

    private void ClientSetMode(HawkNetReader reader, HawkRPCInfo info)
    {
        detectionMode = (PlayerNPCDetectionIconMode)reader.ReadByte();
        onDetectionModeChanged?.Invoke(this, detectionMode);
    }
}
