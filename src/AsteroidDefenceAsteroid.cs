using System;
using HawkNetworking;
using UnityEngine;

/// <summary>
/// An asteroid that flies from syncData.position along syncData.velocity (a direction, scaled by
/// speed) once the server has set its data. The first collider it touches, other asteroids aside,
/// makes the server explode it: onExploded gets that collider, then every peer runs OnExploded.
/// </summary>
public class AsteroidDefenceAsteroid : HawkNetworkBehaviour
{
    private byte RPC_CLIENT_SET_DATA;
    private byte RPC_CLIENT_EXPLODED;

    [SerializeField]
    private float speed = 10f;

    [SerializeField]
    private float destroySecondsAfterExploded = 2f;

    public event Action<AsteroidDefenceAsteroid, Collider> onExploded;

    protected AsteroidDefenceAsteroidSync syncData;

    /// <summary>
    /// The point the asteroid was sent at; only the server knows it.
    /// </summary>
    protected Vector3 serverTarget;

    private bool bHasData;

    private bool bExploded;

    private bool bAssigned;

    private float timeSinceSetData;

    protected override void RegisterRPCs(HawkNetworkObject networkObject)
    {
        base.RegisterRPCs(networkObject);

        RPC_CLIENT_SET_DATA = networkObject.RegisterRPC(ClientSetData, RPCValidateMask.Server);
        RPC_CLIENT_EXPLODED = networkObject.RegisterRPC(ClientExploded, RPCValidateMask.Server);
    }

    /// <summary>
    /// Server only. bAssign lists the asteroid in the AsteroidDefenceAsteroidManager until it
    /// explodes or is destroyed, so the defence can find it.
    /// </summary>
    public void ServerSetData(Vector3 attackPoint, AsteroidDefenceAsteroidSync syncData, bool bAssign)
    {
        if (networkObject == null || !networkObject.IsServer())
            return;

        serverTarget = attackPoint;
        if (bAssign && !bAssigned)
        {
            bAssigned = true;
            UnitySingleton<AsteroidDefenceAsteroidManager>.Instance.Assign(this);
        }

        networkObject.SendRPC(RPC_CLIENT_SET_DATA, RPCRecievers.All, syncData.SerializeNonAlloc());
    }

    private void ClientSetData(HawkNetReader reader, HawkRPCInfo info)
    {
        syncData = reader.ReadBytesAndSize().Deserialize<AsteroidDefenceAsteroidSync>();
        timeSinceSetData = Time.time;
        transform.position = syncData.position;
        bHasData = true;
    }

    private void Update()
    {
        // The position follows from the time since the data came, so every peer agrees on it.
        if (bHasData && !bExploded)
        {
            transform.position = syncData.position + syncData.velocity * speed * (Time.time - timeSinceSetData);
        }
    }

    private void OnCollisionEnter(Collision collision)
    {
        ServerExplode(collision.collider);
    }

    private void OnTriggerEnter(Collider other)
    {
        ServerExplode(other);
    }

    private void ServerExplode(Collider collider)
    {
        if (bExploded || networkObject == null || !networkObject.IsServer())
            return;

        if (collider && collider.GetComponentInParent<AsteroidDefenceAsteroid>())
            return;

        onExploded?.Invoke(this, collider);
        networkObject.SendRPC(RPC_CLIENT_EXPLODED, RPCRecievers.All);
        networkObject.Destroy(destroySecondsAfterExploded);
    }

    private void ClientExploded(HawkNetReader reader, HawkRPCInfo info)
    {
        if (bExploded)
            return;

        bExploded = true;
        OnExploded();
    }

    /// <summary>
    /// Every peer, once: the asteroid leaves the manager and is hidden.
    /// </summary>
    protected virtual void OnExploded()
    {
        Unassign();
        gameObject.SetActive(false);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        Unassign();
    }

    private void Unassign()
    {
        if (bAssigned && AsteroidDefenceAsteroidManager.InstanceExists)
        {
            bAssigned = false;
            AsteroidDefenceAsteroidManager.GetRawInstance().Unassign(this);
        }
    }
}
