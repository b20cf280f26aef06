/*
 * A breakable ore rock that is mined by an explosion within 4 units or by enough hand-tool hits.
 * Mining is decided on the server, which marks the rock mined and runs the break effects locally.
 * It then tells the other peers to do the same and destroys the network object after a delay.
 * OnMined hides the rock on each peer and may spawn a random bonus prefab. On the server it also
 * spawns the ore prefab, pushed by the explosion's force when there was one.
 */
using HawkNetworking;
using ModWobblyLife;
using System;
using UnityEngine.AddressableAssets;
using UnityEngine;

public class AsteroidMiningOreBreakable : HawkNetworkBehaviour
{
    byte RPC_CLIENT_ON_MINED;
    byte RPC_CLIENT_ON_HANDTOOL_HIT;

    [SerializeField]
    AssetReference orePrefab = null;

    [SerializeField]
    BaseParticle destroyParticle = null;

    [SerializeField]
    BaseParticle handToolHitParticlePrefab = null;

    [SerializeField]
    AssetReference[] randomObjectPrefabs = null;

    [Range(0f,1f)]
    [SerializeField]
    float spawnObjectPercentage;

    //The amount of hits a hand tool has to do to explode this.
    sbyte handToolHitsRemaining = 3;

    /// <summary>
    /// Keeps OnMined to at most one run per peer; Mine sets it on the server and ClientOnMined sets
    /// it elsewhere.
    /// </summary>
    bool bMined = false;

    protected override void Awake()
    {
        base.Awake();
    }

    protected override void RegisterRPCs(HawkNetworkObject networkObject)
    {
        base.RegisterRPCs(networkObject);

        RPC_CLIENT_ON_MINED = networkObject.RegisterRPC(ClientOnMined);
        RPC_CLIENT_ON_HANDTOOL_HIT = networkObject.RegisterRPC(ClientOnHandToolHit);
    }

    public void Explode(ExplodeData data)
    {
        float distance = (data.position - transform.position).magnitude;

        // Distance is measured to this transform's pivot, so a blast 5 units away leaves the rock
        // intact.
        if (distance <= 4f)
        {
            Mine(data);
        }
    }

    void Mine(ExplodeData? data)
    {
        if (bMined || networkObject == null)
            return;

        if (networkObject.IsServer())
        {
            // Set on the server only, so repeated explosions or hits never mine twice there, and a
            // client still mines when the server's message comes.
            bMined = true;
            OnMined(data);

            networkObject.SendRPC(RPC_CLIENT_ON_MINED, RPCRecievers.Others);

            // The destroy delay defaults to 1 second. With a destroy particle whose longest
            // duration is 2.5, the network object lives 3.5 seconds.
            float seconds = 1f;

            if (destroyParticle)
            {
                seconds = destroyParticle.GetLongestDuration() + 1f;
            }

            networkObject.Destroy(seconds);
        }
    }

    void SpawnRandomPrefab ()
    {
        // The bonus object appears at the destroy particle's transform when one is set, otherwise
        // at the rock itself.
        Transform anchor = destroyParticle ? destroyParticle.transform : transform;

        // With spawnObjectPercentage 0.25, a roll of 0.2 spawns and 0.3 does not. A value of 0
        // disables spawning, and 1 always spawns because Random.value never exceeds 1.
        if (spawnObjectPercentage > 0f && anchor && UnityEngine.Random.value <= spawnObjectPercentage && randomObjectPrefabs != null && randomObjectPrefabs.Length > 0 )
        {
            // The integer Random.Range excludes its upper bound, so every index is valid.
            AssetReference spawnRef = randomObjectPrefabs[UnityEngine.Random.Range(0, randomObjectPrefabs.Length)];

            if (spawnRef != null && spawnRef.RuntimeKeyIsValid())
            {
                NetworkPrefab.SpawnNetworkPrefab(spawnRef, null, anchor.transform.position, anchor.transform.rotation, null, true, false, false, true);
            }
        }
    }

    void OnMined (ExplodeData? data)
    {
        if (networkObject == null)
            return;

        SpawnRandomPrefab();

        if (destroyParticle)
        {
            destroyParticle.PlayAndDestroy();
        }

        // The rock is hidden on each peer straight away, while the server's network destroy in
        // Mine happens later.
        gameObject.SetActive(false);

        if (networkObject.IsServer())
        {
            // The ore spawns at the MeshRenderer's bounds centre when there is one, rather than at
            // the pivot.
            Vector3 pos = transform.position;

            MeshRenderer mr = GetComponent<MeshRenderer>();
            if (mr)
            {
                pos = mr.bounds.center;
            }

            if (orePrefab != null && orePrefab.RuntimeKeyIsValid())
            {
                // The explosion force is applied in the spawn callback. Hand-tool mining passes
                // null, so the ore gets no push.
                NetworkPrefab.SpawnNetworkPrefab(orePrefab, (HawkNetworkBehaviour mineOreInstance) => 
                {
                    if (mineOreInstance && data != null)
                    {
                        data.Value.ApplyForce(mineOreInstance.GetComponent<Rigidbody>());
                    }
                }, pos, transform.rotation, null, true, true, false, true);
            }
        }
    }

    private void OnCollisionEnter(Collision collision)
    {
        if (networkObject == null)
            return;

        // Hit counting runs on every peer that sees the collision, but only the server's Mine call
        // has an effect.
        HandTool handTool = collision.collider.gameObject.GetComponentElseParent<HandTool>();
        if (handTool && handTool.TryHit(out sbyte damage))
        {
            // Starting from 3 remaining, damage 1 per hit mines the rock on the third hit, and
            // damage 2 mines it on the second.
            handToolHitsRemaining -= damage;

            if (collision.contactCount > 0)
            {
                ContactPoint point = collision.GetContact(0);

                networkObject.SendRPCUnreliable(RPC_CLIENT_ON_HANDTOOL_HIT, RPCRecievers.All, point.point);
            }

            if (handToolHitsRemaining <= 0)
            {
                Mine(null);
            }
        }
    }

    void ClientOnMined(HawkNetReader reader, HawkRPCInfo info)
    {
        if (bMined) //Did this client already start mining?
            return;

        bMined = true;
        OnMined(null);
    }

    void ClientOnHandToolHit(HawkNetReader reader, HawkRPCInfo info)
    {
        // This reads the contact point written by OnCollisionEnter.
        Vector3 point = reader.ReadVector3();

        if (handToolHitParticlePrefab)
        {
            ParticleManager.Instance.PopPlayPush(handToolHitParticlePrefab, point, Quaternion.identity);
        }
    }
}
