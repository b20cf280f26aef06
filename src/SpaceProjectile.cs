using HawkNetworking;
using UnityEngine;

/// <summary>
/// A shot that flies in a straight line from the data the server gives it. Every peer moves it; the
/// server looks along each physics step for the first collider it crosses. A target with an
/// ISpaceProjectileCallback decides whether the shot ends there (true) or flies on (false); where
/// it ends, OnHitCollider runs on the server at the point of impact and the shot is destroyed.
/// </summary>
class SpaceProjectile : HawkNetworkBehaviour
{
    private byte RPC_CLIENT_SET_DATA;
    private byte RPC_CLIENT_HIT;

    [SerializeField]
    private float lifeSeconds = 10f;

    [SerializeField]
    private float destroySecondsAfterHit = 1f;

    protected SpaceProjectileData syncData;

    private bool bFlying;

    private Collider passedCollider;

    protected override void RegisterRPCs(HawkNetworkObject networkObject)
    {
        base.RegisterRPCs(networkObject);

        RPC_CLIENT_SET_DATA = networkObject.RegisterRPC(ClientSetData, RPCValidateMask.Server);
        RPC_CLIENT_HIT = networkObject.RegisterRPC(ClientHit, RPCValidateMask.Server);
    }

    /// <summary>
    /// Server only: launches the shot from data.position along data.velocity (units a second). It
    /// is destroyed after lifeSeconds if it hits nothing.
    /// </summary>
    public void ServerSetData(SpaceProjectileData data)
    {
        if (networkObject == null || !networkObject.IsServer())
            return;

        networkObject.SendRPC(RPC_CLIENT_SET_DATA, RPCRecievers.All, data.SerializeNonAlloc());
        networkObject.Destroy(lifeSeconds);
    }

    private void ClientSetData(HawkNetReader reader, HawkRPCInfo info)
    {
        syncData = reader.ReadBytesAndSize().Deserialize<SpaceProjectileData>();
        transform.position = syncData.position;
        transform.rotation = syncData.rotation;
        bFlying = true;
    }

    private void FixedUpdate()
    {
        if (!bFlying || networkObject == null)
            return;

        Vector3 step = syncData.velocity * Time.fixedDeltaTime;
        if (networkObject.IsServer() && step.sqrMagnitude > 0f
            && Physics.Raycast(transform.position, step.normalized, out RaycastHit hit, step.magnitude, Physics.AllLayers, QueryTriggerInteraction.Ignore)
            && hit.collider != passedCollider && !hit.collider.transform.IsChildOf(transform))
        {
            transform.position = hit.point;
            ServerHit(hit.collider);
            if (!bFlying)
                return;
        }

        transform.position += step;
    }

    private void ServerHit(Collider collider)
    {
        ISpaceProjectileCallback callback = collider.GetComponentInParent<ISpaceProjectileCallback>();
        if (callback != null && !callback.OnSpaceProjectileHit(this))
        {
            // The target lets the shot through; it is not hit again on the way out.
            passedCollider = collider;
            return;
        }

        bFlying = false;
        syncData.position = transform.position;
        OnHitCollider(collider, syncData);

        networkObject.SendRPC(RPC_CLIENT_HIT, RPCRecievers.All, transform.position);
        networkObject.Destroy(destroySecondsAfterHit);
    }

    /// <summary>
    /// Server only, once, with the shot at the point of impact.
    /// </summary>
    protected virtual void OnHitCollider(Collider collider, SpaceProjectileData syncData)
    {
    }

    private void ClientHit(HawkNetReader reader, HawkRPCInfo info)
    {
        bFlying = false;
        transform.position = reader.ReadVector3();
        gameObject.SetActive(false);
    }
}
