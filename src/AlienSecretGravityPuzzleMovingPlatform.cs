/*
 * Server-driven moving platform in a gravity puzzle section. The start button begins a coroutine
 * that pushes the platform's child rigidbody along directionTransform's forward on every physics
 * step. Reaching the end trigger stops it, waits until no player is on it and then ten more
 * seconds, and restarts. HitDeath instead kills players in the respawn areas and restarts at once.
 * Restart destroys this network object and either resets the linked puzzle section or duplicates
 * the platform at its spawn pose. RPCs tell clients to start or stop the moving loop sound, play
 * floor-hit sounds and show the destruction effect.
 */
using System.Collections;
using System.Collections.Generic;
using HawkNetworking;
using UnityEngine;
using UnityEngine.Events;

public class AlienSecretGravityPuzzleMovingPlatform : HawkNetworkBehaviour
{
    /// <summary>
    /// RPC ids assigned in RegisterRPCs, each registered with the Server validate mask.
    /// </summary>
    byte RPC_CLIENT_SET_MOVING;
    byte RPC_CLIENT_PLAY_DESTROYFX;
    byte RPC_CLIENT_HIT_FLOOR;

    [SerializeField]
    private StandButton startButton = null;

    [SerializeField]
    private ColliderTriggerEvent endTrigger = null;

    [SerializeField]
    private WobblyPlayerCharacterTriggerNonNetworked[] respawnAreas = null;

    [SerializeField]
    private Transform directionTransform = null;

    [SerializeField]
    private WobblyPlayerCharacterTriggerNonNetworked onPlatformTrigger = null;

    [SerializeField, FMODUnity.EventRef]
    private string movingLoop = null;

    [SerializeField]
    private SoundRoomData soundRoom = default;

    [SerializeField]
    private BaseParticle destroyFXPrefab = null;

    /// <summary>
    /// Parsed as a Guid in Restart; a value that does not parse makes Restart duplicate the
    /// platform instead of resetting a section.
    /// </summary>
    [SerializeField]
    private string puzzleSectionGUIDStr = null;

    [SerializeField, FMODUnity.EventRef]
    private string hitFloorOneshot = null;

    [SerializeField]
    private CollisionEvent collisionEvent = null;

    [SerializeField]
    private float movementForce = 10f;

    /// <summary>
    /// Non-null while moving or while waiting to restart; the start button and the end trigger
    /// check them to ignore repeat presses and re-entry.
    /// </summary>
    private Coroutine moveCoroutine = null,
                      completedCoroutine = null;

    /// <summary>
    /// Pose recorded at network start and used when the platform is duplicated on restart.
    /// </summary>
    private Vector3 spawnPoint = default;
    private Quaternion spawnRotation = default;
    private FMOD.Studio.EventInstance movingInstance = default;
    /// <summary>
    /// Set on death or restart, so HitDeath runs at most once per platform.
    /// </summary>
    private bool bDead = false;
    /// <summary>
    /// Time.time of the last accepted collision, used to space out floor-hit sounds.
    /// </summary>
    private float timeSinceHitFloor = 0f;

    protected override void RegisterRPCs(HawkNetworkObject networkObject)
    {
        base.RegisterRPCs(networkObject);
        RPC_CLIENT_SET_MOVING = networkObject.RegisterRPC(this.ClientSetMoving, RPCValidateMask.Server);
        RPC_CLIENT_PLAY_DESTROYFX = networkObject.RegisterRPC(this.ClientPlayDestroyFX, RPCValidateMask.Server);
        RPC_CLIENT_HIT_FLOOR = networkObject.RegisterRPC(this.ClientHitFloor, RPCValidateMask.Server);
    }

    protected override void NetworkStart(HawkNetworkObject networkObject)
    {
        base.NetworkStart(networkObject);
        startButton.onButtonPressed.AddListener(OnStartButtonPressed);
        endTrigger.onTriggerEnter.AddListener(OnEndTriggerEnter);

        spawnPoint = transform.position;
        spawnRotation = transform.rotation;
        collisionEvent.onCollisionEnter.AddListener(OnCollisionEnterEvent);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        // If the object is destroyed while the loop is still playing, the loop stops immediately
        // and is released.
        if(movingInstance.isValid())
        {
            movingInstance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
            WobblySoundRoomManager.ReleaseInstance(soundRoom, movingInstance);
        }
    }

    void OnCollisionEnterEvent(CollisionEvent colEvent, Collision collision)
    {
        // Collisions with anything carrying a HawkTransformSync do not count as floor hits.
        if(collision.collider.GetComponentInParent<HawkTransformSync>() != null)
            return;

        // Allows one hit per 0.5 s: after a hit at t = 3.0, a hit at 3.2 is ignored and one at 3.6
        // is accepted. Every peer updates the timestamp, but only the server sends the RPC.
        if(Time.time - timeSinceHitFloor > 0.5f)
        {
            timeSinceHitFloor = Time.time;
            if(networkObject != null && networkObject.IsServer())
            {
                // Sent unreliably, so a lost message only skips one sound.
                networkObject.SendRPCUnreliable(RPC_CLIENT_HIT_FLOOR, RPCRecievers.AllClients);
            }
        }
    }

    void OnEndTriggerEnter(ColliderTriggerEvent triggerEvent, Collider collider)
    {
        // Once completion has started, later trigger entries are ignored.
        if(completedCoroutine != null)
            return;

        // Only this platform's own colliders count as reaching the end.
        if(collider.GetComponentInParent<AlienSecretGravityPuzzleMovingPlatform>() == this)
        {
            Rigidbody rb = GetComponentInChildren<Rigidbody>();
            if(rb)
            {
                // Horizontal velocity is zeroed so the platform stops at the end, while vertical
                // velocity is kept.
                Vector3 vel = rb.velocity;
                vel.x = vel.z = 0f;
                rb.velocity = vel;
            }
            // Runs on every peer; the Restart at the end of the coroutine only acts on the server.
            completedCoroutine = StartCoroutine(RestartAfterPlayersLeave());
            StopMovingCoroutine();
        }
    }

    IEnumerator RestartAfterPlayersLeave()
    {
        // Checks every frame until the platform trigger is empty and then waits a fixed 10 s, so a
        // player who stays on the platform delays the restart without limit.
        while(onPlatformTrigger.ContainsPlayers())
            yield return null;
        yield return new WaitForSeconds(10f);
        Restart(true);
    }

    void StopMovingCoroutine()
    {
        // Every peer stops its own coroutine, but only the server tells clients to stop the loop
        // sound.
        if(networkObject != null && networkObject.IsServer())
        {
            networkObject.SendRPC(RPC_CLIENT_SET_MOVING, RPCRecievers.AllClients, false);
        }

        if(moveCoroutine != null)
        {
            StopCoroutine(moveCoroutine);
            moveCoroutine = null;
        }
    }

    void OnStartButtonPressed()
    {
        // Ignored while moving, after completion has begun, and on clients.
        if(moveCoroutine != null || completedCoroutine != null)
            return;
        if(networkObject == null || !networkObject.IsServer())
            return;

        // Disabling the button keeps it from starting a second run.
        if(startButton)
            startButton.SetServerInteractable(false);

        moveCoroutine = StartCoroutine(Moving());
    }

    IEnumerator Moving()
    {
        // Tells clients to start the moving loop sound.
        networkObject.SendRPC(RPC_CLIENT_SET_MOVING, RPCRecievers.AllClients, true);
        // The direction is read once, so turning directionTransform later does not steer a running
        // platform.
        Vector3 direction = directionTransform.forward;
        Rigidbody rigidbody = GetComponentInChildren<Rigidbody>();
        // Without a child rigidbody the coroutine ends at once, but moveCoroutine keeps its
        // handle, so the start button stays ignored.
        if(rigidbody)
        {
            WaitForFixedUpdate wait = new WaitForFixedUpdate();
            while(true)
            {
                yield return wait;
                // Acceleration mode ignores mass: with movementForce 10, the body gains 10 units/s
                // of speed each second along direction.
                rigidbody.AddForce(direction * movementForce, ForceMode.Acceleration);
            }
        }
    }

    /// <summary>
    /// Called by the section reset. On the server it stops the platform, broadcasts the destruction
    /// effect at the rigidbody's pose, kills players in the respawn areas and restarts without
    /// vanishing.
    /// </summary>
    internal void HitDeath()
    {
        if(networkObject == null || !networkObject.IsServer())
            return;

        if(bDead)
            return;

        bDead = true;
        Rigidbody rigidbody = GetComponentInChildren<Rigidbody>();
        if(rigidbody)
        {
            rigidbody.velocity = Vector3.zero;
            networkObject.SendRPC(RPC_CLIENT_PLAY_DESTROYFX, RPCRecievers.AllClients, rigidbody.transform.position, rigidbody.transform.rotation);
        }
        StopMovingCoroutine();

        for(int i = 0; i < respawnAreas.Length; ++i)
        {
            WobblyPlayerCharacterTriggerNonNetworked area = respawnAreas[i];
            if(area)
            {
                List<PlayerCharacter> overlappers = area.GetOverlappingPlayers();
                // Iterating from the end keeps the indices valid if the list shrinks during Kill.
                for(int j = overlappers.Count - 1; j >= 0; --j)
                {
                    PlayerCharacter playerCharacter = overlappers[j];
                    // Only active characters that still have a player controller are killed.
                    if(playerCharacter && playerCharacter.gameObject.activeInHierarchy && playerCharacter.GetPlayerController())
                    {
                        playerCharacter.Kill(0f);
                    }
                }
            }
        }

        Restart(false);
    }

    /// <summary>
    /// bVanish is true on completion and false on death; after a death, the client RPC has already
    /// hidden the object.
    /// </summary>
    void Restart(bool bVanish)
    {
        if(networkObject == null || !networkObject.IsServer())
            return;

        // Marked dead first, so the section reset below skips this platform instead of calling
        // HitDeath, which would restart the section a second time and respawn its players twice.
        bDead = true;

        // In both branches below, the network destroy is scheduled with a 1 s delay.
        networkObject.Destroy(1f);

        // A GUID that parses is used to find the section's GUIDComponent and call ServerRestart.
        // If no component or section is found, only the delayed destroy happens.
        if(System.Guid.TryParse(puzzleSectionGUIDStr, out System.Guid guid))
        {
            GUIDComponent guidComponent = UnitySingleton<GUIDComponentManager>.Instance.GetFirstGUIDComponent(guid);
            if(guidComponent)
            {
                AlienSecretGravityPuzzle_Section section = guidComponent.GetComponent<AlienSecretGravityPuzzle_Section>();
                if(section)
                {
                    section.ServerRestart();
                    if(bVanish)
                        VanishComponent.VanishAndDestroy(gameObject);
                }
            }
        }
        else
        {
            // Otherwise a copy of this platform is spawned at the recorded spawn pose and moved
            // into this object's scene.
            NetworkPrefab.DuplicateNetworkPrefab(this,
                (x) =>
                {
                    if(x)
                    {
                        UnityEngine.SceneManagement.SceneManager.MoveGameObjectToScene(x.gameObject, gameObject.scene);
                        if(bVanish)
                            VanishComponent.VanishAndDestroy(gameObject);
                    }
                },
                spawnPoint, spawnRotation);
        }
    }

    void ClientHitFloor(HawkNetReader reader, HawkRPCInfo info)
    {
        if(!string.IsNullOrEmpty(hitFloorOneshot))
        {
            Rigidbody rb = GetComponentInChildren<Rigidbody>();
            if(rb)
            {
                // The oneshot is attached to the rigidbody's object, so the sound follows it.
                FMODUnity.RuntimeManager.PlayOneShotAttached(hitFloorOneshot, rb.transform.gameObject);
            }
        }
    }

    void ClientPlayDestroyFX(HawkNetReader reader, HawkRPCInfo info)
    {
        Vector3 position = reader.ReadVector3();
        Quaternion rotation = reader.ReadQuaternion();

        if(destroyFXPrefab)
            UnitySingleton<ParticleManager>.Instance.PopPlayPush(destroyFXPrefab, position, rotation, 1f, soundRoom.soundRoom);

        // The platform is hidden locally right after the effect plays; the network object is
        // removed by the server's delayed destroy.
        gameObject.SetActive(false);
    }

    void ClientSetMoving(HawkNetReader reader, HawkRPCInfo info)
    {
        bool bMoving = reader.ReadBoolean();
        if(bMoving)
        {
            Rigidbody rigidbody = GetComponentInChildren<Rigidbody>();
            // An existing valid instance stops a second loop from starting.
            if(!movingInstance.isValid() && !string.IsNullOrEmpty(movingLoop) && rigidbody)
            {
                movingInstance = WobblySoundRoomManager.CreateInstance(soundRoom, movingLoop, 1f);
                FMODUnity.RuntimeManager.AttachInstanceToGameObject(movingInstance, rigidbody.transform, rigidbody);
                movingInstance.start();
            }
        }
        else
        {
            if(movingInstance.isValid())
            {
                movingInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
                WobblySoundRoomManager.ReleaseInstance(soundRoom, movingInstance);
                // Clearing the handle lets a later start create a new instance.
                movingInstance.clearHandle();
            }
        }
    }
}
