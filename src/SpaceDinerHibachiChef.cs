/*
 * Drives a networked chef that, while on the job, switches between left and right sides and throws
 * attack objects at random intervals. ServerSetOnJob(true) starts ServerJobUpdate on the server,
 * which flips the side and sends attack triggers to all peers. State changes go through
 * ServerUpdateAnimation, which sends them one frame later with a timestep so clients apply only
 * newer state to their animator. Attack animations call back through animation events, and only
 * the server then spawns the projectile, launches it inside a cone around the hip's forward and
 * schedules its cleanup. A separate server call broadcasts a random missed-order dialog index for
 * every peer to play.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using HawkNetworking;
using UnityEngine.AddressableAssets;

public class SpaceDinerHibachiChef : HawkNetworkSubBehaviour
{
    [SerializeField] float changeSideSecondsMin = 5f;
    [SerializeField] float changeSideSecondsMax = 15f;

    [SerializeField] float attackSecondsMin = 5f;
    [SerializeField] float attackSecondsMax = 15f;

    /// <summary>
    /// Half-width in degrees of the horizontal cone that attacks are thrown in; 45 allows any yaw
    /// from -45 to 45 around hipTransform.forward, the same cone OnDrawGizmosSelected draws.
    /// </summary>
    [SerializeField] float attackConeRotation = 45f;
    [SerializeField] float attackForwardForce = 10f;
    [SerializeField] float attackUpForce = 5f;

    [SerializeField] Animator animator = null;

    [SerializeField] AssetReference leftAttackDynamicPrefab = null;
    [SerializeField] AssetReference rightAttackDynamicPrefab = null;

    [SerializeField] Transform attackSpawnPoint = null;
    [SerializeField] Transform hipTransform = null;

    [SerializeField] NPCDialogScriptableObject[] missedOrderDialogs;

    /// <summary>
    /// Side and on-job state; the server writes it directly, clients replace it in
    /// ClientSetAnimation, and IsOnJob reads it on either.
    /// </summary>
    SpaceDinerHibachiAnimation animationData;

    Coroutine serverUpdateAnimCoroutine;
    Coroutine serverUpdateJob;

    /// <summary>
    /// Time.time of the last side change, set in ServerSetOnLeft; ServerJobUpdate holds attacks
    /// until 0.5 s after it.
    /// </summary>
    float timeSinceChangeSide;

    /// <summary>
    /// Timestep of the newest animation message applied here; it starts at 0, so a message stamped
    /// 0 is ignored.
    /// </summary>
    System.UInt64 animationTimestep;

    byte RPC_CLIENT_SET_ANIMATION;
    byte RPC_CLIENT_TRIGGER_ATTACK;
    byte RPC_CLIENT_PLAY_MISSED_ORDER_DIALOG;

    public override void RegisterRPCs(HawkNetworkObject networkObject)
    {
        base.RegisterRPCs(networkObject);

        RPC_CLIENT_SET_ANIMATION = networkObject.RegisterRPC(ClientSetAnimation, RPCValidateMask.Server);
        RPC_CLIENT_TRIGGER_ATTACK = networkObject.RegisterRPC(ClientTriggerAttack, RPCValidateMask.Server);
        RPC_CLIENT_PLAY_MISSED_ORDER_DIALOG = networkObject.RegisterRPC(ClientPlayMissedOrderDialog, RPCValidateMask.Server);
    }

    public override void NetworkPost(HawkNetworkObject networkObject)
    {
        base.NetworkPost(networkObject);
    }

    /// <summary>
    /// Animation events fire on every peer playing the attack, but ServerAttackSpawn returns
    /// anywhere but the server, so each throw is spawned once.
    /// </summary>
    private void AnimationEvent_AttackLeft()
    {
        ServerAttackSpawn(leftAttackDynamicPrefab);
    }

    private void AnimationEvent_AttackRight()
    {
        ServerAttackSpawn(rightAttackDynamicPrefab);
    }

    void ServerAttackSpawn(AssetReference prefab)
    {
        if (networkObject == null || !networkObject.IsServer())
        {
            return;
        }

        if (!attackSpawnPoint)
        {
            return;
        }

        // Random yaw about the world up axis, applied to the hip's forward; with
        // attackConeRotation 45 a roll of 30 turns the throw 30 degrees to one side.
        Quaternion rotation = Quaternion.AngleAxis(Random.Range(-attackConeRotation, attackConeRotation), Vector3.up);
        Vector3 direction = (rotation) * (hipTransform.forward);

        System.Action<HawkNetworkBehaviour> onSpawned = delegate (HawkNetworkBehaviour x)
        {
            if (x)
            {
                var rigidbody = x.GetComponent<Rigidbody>();
                // Collisions are off at launch and turned back on 0.3 s later by
                // EnableCollisionAfter, so the object does not collide during its first moments of
                // flight.
                rigidbody.detectCollisions = false;

                float extraVelocity = Random.Range(-1f, 1f);
                // The velocity change is the direction times attackForwardForce plus a random -1
                // to 1, plus attackUpForce upward; with defaults 10 and 5 the throw gets 9 to 11
                // along the cone direction and 5 straight up, whatever its mass.
                Vector3 force = direction * (attackForwardForce + extraVelocity);

                force += Vector3.up * attackUpForce;
                rigidbody.AddForce(force, ForceMode.VelocityChange);

                var banana = x.GetComponent<BananaToPeel>();
                if (banana)
                {
                    // Only banana attacks get a delayed cleanup: each peel it reports goes to
                    // OnServerSplatSpawned.
                    banana.onServerBananaPeelSpawned += OnServerSplatSpawned;
                }

                // Started on NetworkCoroutine.Instance rather than the chef, so the chef's own
                // StopCoroutine calls do not cancel it.
                NetworkCoroutine.Instance.StartCoroutine(EnableCollisionAfter(rigidbody, 0.3f));
            }
        };

        NetworkPrefab.SpawnNetworkPrefab(prefab, onSpawned, attackSpawnPoint.position, attackSpawnPoint.rotation, null, true, true);
    }

    void OnServerSplatSpawned(HawkNetworkBehaviour networkBehaviour)
    {
        // Each peel lives a random 15 to 40 seconds before being shrunk or vanished.
        float delayDestroy = Random.Range(15f, 40f);
        NetworkCoroutine.Instance.StartCoroutine(DestroyAttackObjectAfter(networkBehaviour, delayDestroy));
    }

    IEnumerator DestroyAttackObjectAfter(HawkNetworkBehaviour networkBehaviour, float seconds)
    {
        float time = Time.time;
        while (Time.time - time <= seconds)
        {
            yield return null;
        }

        // The object may already be destroyed after the wait; Unity's implicit bool check treats a
        // destroyed object as false.
        if (networkBehaviour)
        {
            // shrink banana peels
            var bananaPeel = networkBehaviour.GetComponent<BananaPeel>();
            if (bananaPeel)
            {
                bananaPeel.ServerShrinkAndDestroy();
            }
            else
            {
                VanishComponent.VanishAndDestroy(networkBehaviour.gameObject);
            }
            
        }
    }

    IEnumerator EnableCollisionAfter(Rigidbody rigidbody, float seconds)
    {
        float time = Time.time;
        while (Time.time - time < seconds)
        {
            yield return null;
        }

        if (rigidbody)
        {
            rigidbody.detectCollisions = true;
        }
    }

    IEnumerator ServerJobUpdate()
    {
        // Both timers count from the coroutine start and are rerolled only when they fire, so side
        // changes and attacks run on independent random schedules.
        float timeTillChange = UnityEngine.Random.Range(changeSideSecondsMin, changeSideSecondsMax);
        float timeSinceChange = Time.time;

        float timeTillAttack = UnityEngine.Random.Range(attackSecondsMin, attackSecondsMax);
        float timeSinceAttack = Time.time;

        while (true)
        {
            // Yielding first means nothing happens on the frame the job starts, and both checks
            // run once per frame.
            yield return null;

            // change sides
            if ((Time.time - timeSinceChange) >= timeTillChange)
            {
                timeSinceChange = Time.time;
                timeTillChange = UnityEngine.Random.Range(changeSideSecondsMin, changeSideSecondsMax);

                ServerSetOnLeft(!animationData.bIsOnLeft);
            }

            // attack
            if ((Time.time - timeSinceAttack) >= timeTillAttack)
            {
                // Within 0.5 s of a side change the attack is skipped without resetting its timer,
                // so it retries every frame until the window passes; an attack due at t=10.2 after
                // a change at t=10.0 fires at about t=10.5.
                if ((Time.time - timeSinceChangeSide) > 0.5f)
                {
                    timeSinceAttack = Time.time;
                    timeTillAttack = UnityEngine.Random.Range(attackSecondsMin, attackSecondsMax);

                    // The side is picked at random per attack, independent of bIsOnLeft; true
                    // makes clients fire the left attack trigger.
                    ServerTriggerAttack(UnityEngine.Random.value > 0.5f);
                }
                
            }
        }
    }

    public void ServerSetOnJob(bool bIsOnJob)
    {
        if (networkObject == null || !networkObject.IsServer())
        {
            return;
        }

        // Repeat calls are no-ops, so the job coroutine is not restarted and no extra RPC is sent
        // for the same state.
        if (animationData.bIsOnJob == bIsOnJob)
        {
            return;
        }

        animationData.bIsOnJob = bIsOnJob;

        // Stopping any running job first keeps at most one ServerJobUpdate alive; turning the job
        // off just stops it.
        if (serverUpdateJob != null)
        {
            StopCoroutine(serverUpdateJob);
        }

        if (bIsOnJob)
        {
            serverUpdateJob = StartCoroutine(ServerJobUpdate());
        }

        ServerUpdateAnimation();
    }

    public void StopDialog()
    {
        var playerNPCComponent = GetComponent<PlayerNPCDialog>();
        if (playerNPCComponent)
        {
            playerNPCComponent.StopDialog();
        }
    }
    
    void ServerSetOnLeft(bool bIsOnLeft)
    {
        if (networkObject == null || !networkObject.IsServer())
        {
            return;
        }

        if (animationData.bIsOnLeft == bIsOnLeft)
        {
            return;
        }

        timeSinceChangeSide = Time.time;
        animationData.bIsOnLeft = bIsOnLeft;

        ServerUpdateAnimation();
    }

    void ServerTriggerAttack(bool bIsOnLeft)
    {
        if (networkObject == null || !networkObject.IsServer())
        {
            return;
        }

        networkObject.SendRPC(RPC_CLIENT_TRIGGER_ATTACK, RPCRecievers.All, bIsOnLeft);
    }

    void ServerUpdateAnimation()
    {
        if (networkObject == null || !networkObject.IsServer())
        {
            return;
        }

        // Restarting the coroutine collapses several state changes in one frame into a single RPC;
        // ServerSetOnJob and ServerSetOnLeft in the same frame send one message carrying both.
        if (serverUpdateAnimCoroutine != null)
        {
            StopCoroutine(serverUpdateAnimCoroutine);
        }

        serverUpdateAnimCoroutine = StartCoroutine(ServerUpdateAnimation_Internal());
    }

    IEnumerator ServerUpdateAnimation_Internal()
    {
        yield return null;

        // The timestep lets ClientSetAnimation drop any message whose timestep is not greater than
        // the last one it applied.
        networkObject.SendRPC(RPC_CLIENT_SET_ANIMATION, true, RPCRecievers.All, HawkNetworkManager.DefaultInstance.GetTimestep(), animationData.SerializeNonAlloc());
    }

    public void ServerPlayMissedOrderDialog()
    {
        if (networkObject == null || !networkObject.IsServer())
        {
            return;
        }

        if (missedOrderDialogs.Length > 0)
        {
            // Random.Range with int arguments excludes the maximum, so the index runs from 0 to
            // Length-1 before being sent as a byte.
            byte index = (byte)Random.Range(0, missedOrderDialogs.Length);
            networkObject.SendRPC(RPC_CLIENT_PLAY_MISSED_ORDER_DIALOG, RPCRecievers.All, index);
        }
    }

    void ClientPlayMissedOrderDialog(HawkNetReader reader, HawkRPCInfo info)
    {
        byte index = reader.ReadByte();
        // Indices outside the local array are ignored, so a peer with a shorter array plays
        // nothing.
        if (index >= 0 && index < missedOrderDialogs.Length)
        {
            if (missedOrderDialogs.Length > 0)
            {
                var playerNPDComponent = GetComponent<PlayerNPCDialog>();
                if (playerNPDComponent)
                {
                    playerNPDComponent.PlayDialog(missedOrderDialogs[index], NPCDialogType.NPC, true, this);
                }
            }
        }
    }

    void ClientSetAnimation(HawkNetReader reader, HawkRPCInfo info)
    {
        System.UInt64 timestep = reader.ReadUInt64();
        // Out-of-order or repeated messages are dropped: after applying timestep 8, any message
        // stamped 8 or lower is ignored.
        if (animationTimestep >= timestep)
        {
            return;
        }
        animationTimestep = timestep;

        // The whole state is replaced, then pushed into the animator's bOnLeftSide and bOnJob
        // parameters.
        animationData = animationData.Deserialize(reader.ReadBytesAndSize());

        animator.SetBool("bOnLeftSide", animationData.bIsOnLeft);
        animator.SetBool("bOnJob", animationData.bIsOnJob);
    }

    void ClientTriggerAttack(HawkNetReader reader, HawkRPCInfo info)
    {
        // Attack triggers that arrive while the local state is off-job are discarded, and the side
        // flag is read only when on the job.
        if (animationData.bIsOnJob)
        {
            if (reader.ReadBoolean())
            {
                animator.SetTrigger("tAttackLeft");
            }
            else
            {
                animator.SetTrigger("tAttackRight");
            }
        }
    }

    public bool IsOnJob()
    {
        return animationData.bIsOnJob;
    }

    /// <summary>
    /// Editor view of the attack cone: two unit-length edges from the hip and a line joining their
    /// ends.
    /// </summary>
    private void OnDrawGizmosSelected()
    {
        if (hipTransform)
        {
            Gizmos.color = Color.yellow;

            Gizmos.DrawLine(hipTransform.position, hipTransform.position + (Quaternion.AngleAxis(-attackConeRotation, Vector3.up) * hipTransform.forward));
            Gizmos.DrawLine(hipTransform.position, hipTransform.position + (Quaternion.AngleAxis(attackConeRotation, Vector3.up) * hipTransform.forward));
            Gizmos.DrawLine(hipTransform.position + (Quaternion.AngleAxis(-attackConeRotation, Vector3.up) * hipTransform.forward), hipTransform.position + (Quaternion.AngleAxis(attackConeRotation, Vector3.up) * hipTransform.forward));
        }
    }
}
