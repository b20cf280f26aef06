/*
 * Drives a throwable missile that the server launches when the last hand lets go of it or when it
 * is hit by an explosion. ServerActivate either asks the world object to spawn a replacement (when
 * this is the original object) or starts the thrust coroutine and tells every client to play the
 * launch effect. ServerSimulate pushes the body along its center-of-mass up axis until the fuel
 * runs out, then calls ServerExplode. A hard impact also calls ServerExplode, which schedules the
 * network destroy and sends the explode RPC to all clients, where the object is hidden.
 */
using ModWobblyLife;
using HawkNetworking;
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(GrabStat))]
public class SpaceMissileToy : HawkNetworkSubBehaviour, IExplode, IModExplode
{
    /// <summary>
    /// RPC ids are assigned in RegisterRPCs and must be set before any SendRPC below.
    /// </summary>
    protected byte RPC_CLIENT_ACTIVATED;
    protected byte RPC_CLIENT_EXPLODE;

    [SerializeField]
    BaseParticle activatedFX;
    [SerializeField]
    Transform centerOfMass;
    [SerializeField]
    float extinguisherForce = 400.0f;
    [SerializeField]
    float fuelTime = 15.0f;
    [SerializeField]
    ExplosionParticle explosion;
    [SerializeField]
    float massModifier = 100.0f;

    bool bActivated = false;
    float timeSinceActivated = 0.0f;
    Coroutine serverSimulate = null;

    public override void RegisterRPCs(HawkNetworkObject networkObject)
    {
        base.RegisterRPCs(networkObject);

        RPC_CLIENT_ACTIVATED = networkObject.RegisterRPC(ClientActivated, RPCValidateMask.Server);
        RPC_CLIENT_EXPLODE = networkObject.RegisterRPC(ClientExplode, RPCValidateMask.Server);
    }
    public override void NetworkStart(HawkNetworkObject networkObject)
    {
        base.NetworkStart(networkObject);

        GetComponent<GrabStat>().onLastRelease += OnLastRelease;
    }
    void OnLastRelease(PlayerCharacter playerCharacter, RagdollHandJoint handJoint)
    {
        ServerActivate();
    }

    void OnCollisionEnter(Collision collision)
    {
        // Ignores impacts during the first 0.2 seconds after timeSinceActivated, so the launch
        // itself does not trigger an explosion.
        if (Time.time - timeSinceActivated < 0.2f)
            return;

        // Only impacts faster than 20 units per second count, and hits on a player's body are
        // skipped.
        if (collision.relativeVelocity.magnitude > 20.0f)
        {
            // Self kill?
            if (collision.collider.GetComponentInParent<PlayerBody>())
                return;

            ServerExplode();
        }
    }

    void ServerActivate()
    {
        if (networkObject == null || !networkObject.IsServer())
            return;

        if (bActivated)
            return;

        // bActivated is never cleared, so each instance launches at most once.
        bActivated = true;
        timeSinceActivated = Time.time;

        WorldDynamicObject worldDynamicObject = GetComponent<WorldDynamicObject>();
        if (worldDynamicObject)
        {
            // The original object does not fly itself; ForceReplacement runs instead, and neither
            // thrust nor the launch RPC is started here for it.
            if (worldDynamicObject.IsOrignalObject())
            {
                worldDynamicObject.ForceReplacement();
            }
            else
            {
                if (serverSimulate == null)
                    serverSimulate = StartCoroutine(ServerSimulate());

                networkObject.SendRPC(RPC_CLIENT_ACTIVATED, true, RPCRecievers.All);
            }
        }
    }
    IEnumerator ServerSimulate()
    {
        Rigidbody rigidbody = GetComponent<Rigidbody>();

        // Setup rocket motion
        rigidbody.mass *= massModifier;
        rigidbody.angularDrag = 20.0f;

        WaitForFixedUpdate fixedUpdate = new WaitForFixedUpdate();
        while (fuelTime > 0.0f)
        {
            yield return fixedUpdate;

            // fuelTime is the field itself, so it is used up rather than copied; with the default
            // 15 seconds and a 0.02 fixed step this loop runs 750 times.
            fuelTime -= Time.fixedDeltaTime;

            rigidbody.AddForceAtPosition(centerOfMass.up * extinguisherForce, centerOfMass.position, ForceMode.Acceleration);
        }

        ServerExplode();
    }

    /// <summary>
    /// Being caught in another explosion launches the missile rather than exploding it.
    /// </summary>
    public void Explode(ExplodeData data)
    {
        ServerActivate();
    }

    private void ServerExplode()
    {
        if (networkObject == null || !networkObject.IsServer())
            return;

        // Inactive objects are skipped, so a missile already hidden by ClientExplode is not
        // destroyed twice.
        if (gameObject.activeInHierarchy)
        {
            float destroyAfterSeconds = 1.0f;
            // Keeps the object alive one second past the longest explosion particle, or one second
            // when there is no explosion.
            if (explosion)
                destroyAfterSeconds = explosion.GetLongestDuration() + 1.0f;

            networkObject.Destroy(destroyAfterSeconds);
            networkObject.SendRPC(RPC_CLIENT_EXPLODE, RPCRecievers.All);
        }
    }

    void ClientActivated(HawkNetReader reader, HawkRPCInfo info)
    {
        if (activatedFX)
            activatedFX.Play();
    }
    void ClientExplode(HawkNetReader reader, HawkRPCInfo info)
    {
        if (explosion)
            explosion.PlayAndDestroy();

        // Spaceship part of lock thing
        gameObject.SetActive(false);
    }

    public bool IsGrabbable()
    {
        return true;
    }
}
