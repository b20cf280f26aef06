/*
 * Runs a networked arcade minigame where one player rides a bike between lanes and dodges
 * projectiles until hit. Interacting sends an enter request to the server; the server claims the
 * seat, runs the speed and spawn loop and moves the bike on validated input. It then broadcasts a
 * timestamped occupied flag, to which every client answers by starting visuals and music. A hit or
 * an exit request reverses this: the server clears its state, broadcasts the free flag and
 * respawns the player. Clients only render, play sounds and send lane input, while speed, bullets
 * and the lane index belong to the server.
 */
using System.Collections;
using System.Collections.Generic;
using HawkNetworking;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Serialization;
using TMPro;
using FMODUnity;
using FMOD.Studio;

public class SpeedwayArcadeGame : HawkNetworkBehaviour
{
    /// <summary>
    /// RPC identifiers; each is overwritten with the id the network object returns in RegisterRPCs,
    /// so they are only meaningful after registration.
    /// </summary>
    private byte RPC_SERVER_REQUEST_ENTER = 0;
    private byte RPC_SERVER_REQUEST_EXIT = 0;
    private byte RPC_CLIENT_ENTERED_EXITED = 0;
    private byte RPC_CLIENT_ENTERED = 0;
    private byte RPC_CLIENT_EXITED = 0;
    private byte RPC_SERVER_RELIABLE_INPUT = 0;
    private byte RPC_CLIENT_MOVED = 0;
    private byte RPC_CLIENT_SET_SPEED = 0;
    private byte RPC_CLIENT_SET_SCORE = 0;
    private byte RPC_CLIENT_BULLET_SPAWNED = 0;
    private byte RPC_CLIENT_BULLET_DESTROYED = 0;

    /// <summary>
    /// Seconds after entry before the server starts accelerating and spawning, and before the score
    /// begins counting on clients.
    /// </summary>
    [SerializeField] private float startUpDelay = 1.0f;
    [SerializeField] private PlayerCharacterSpawnPoint spawnPoint = null;
    [SerializeField] private CharacterCustomize npcCustomize = null;
    [SerializeField] private ActionInteractBasic actionInteract = null;
    [SerializeField] private CameraFocus cameraFocus = null;
    [SerializeField] private Rigidbody bikeRigidbody = null;
    /// <summary>
    /// Index into bikePositions for the lane the bike is in; ServerMoveBike keeps it between 0 and
    /// bikePositions.Length - 1.
    /// </summary>
    [SerializeField] private byte bikePos = 1;
    [SerializeField] private Transform[] bikePositions = null;
    [SerializeField] private SpeedwayArcadeGameBulletLine[] bulletLines = null;
    [SerializeField] private AssetReference[] bulletPrefabs = null;
    /// <summary>
    /// maxSpeed caps the server's speed ramp, acceleration is added per second, and currentSpeed's
    /// serialized value becomes the start speed in NetworkStart before it is overwritten by the
    /// simulation or by speed RPCs.
    /// </summary>
    [SerializeField] private float maxSpeed = 10.0f;
    [SerializeField] private float acceleration = 0.1f;
    [SerializeField] private float currentSpeed = 1.0f;
    [SerializeField] private Renderer floorRenderer = null;
    [SerializeField] private TextMeshPro scoreText = null;
    /// <summary>
    /// Scales how far the floor texture scrolls per unit of speed per second in SimulateVisuals.
    /// </summary>
    [SerializeField] private float floorOffsetYMul = 0.01f;
    [SerializeField] private Transform playerHitTransform = null;
    /// <summary>
    /// A bullet whose position comes closer than this to playerHitTransform counts as a hit and
    /// ends the run.
    /// </summary>
    [SerializeField] private float playerHitRadius = 1.0f;

    [Header("Sounds")]
    [SerializeField, EventRef] private string startupOneshot;
    [SerializeField, EventRef] private string failedOneshot;
    [SerializeField, EventRef] private string idleMusicPath;
    [SerializeField, EventRef] private string musicPath;
    [SerializeField, EventRef] private string bikeSoundPath;
    [SerializeField, EventRef] private string bulletSpawnOneshot;
    [SerializeField, EventRef] private string bulletDestroyOneshot;
    [SerializeField, EventRef] private string movedOneshot;
    [SerializeField] private SoundRoomData soundRoom = null;
    
    /// <summary>
    /// The player in the seat, set by the server on entry and by ClientEntered on the owning
    /// client; null means nobody is playing from this machine's view.
    /// </summary>
    private PlayerController currentController = null;
    /// <summary>
    /// Replicated occupied state, written only by ClientEnterExited; it gates both the interact
    /// prompt and server entry requests.
    /// </summary>
    private bool bOccupied = false;
    /// <summary>
    /// Timestep of the newest enter/exit message applied, so a late, older message cannot overwrite
    /// a newer state.
    /// </summary>
    private ulong occupiedTimestep = 0;
    /// <summary>
    /// Server-side list of live bullets, used to clean them all up on exit or destroy.
    /// </summary>
    private List<HawkNetworkBehaviour> spawnedBullets = new List<HawkNetworkBehaviour>();
    private float startSpeed = 0.0f;
    private Coroutine simulateClientInputCoroutine = null;
    private Coroutine simulateGameServerCoroutine = null;
    private Coroutine simulateVisualsCoroutine = null;
    /// <summary>
    /// Created lazily in SimulateVisuals and reused afterwards so the floor fade can still be reset
    /// when the game ends.
    /// </summary>
    private MaterialPropertyBlock floorPropertyBlock = null;
    private EventInstance musicInstance = default;
    private EventInstance bikeInstance = default;

    private static int Shader_OffsetY = Shader.PropertyToID("_OffsetY");
    private static int Shader_Fade = Shader.PropertyToID("_Fade");
    /// <summary>
    /// One packet instance shared by every arcade in the scene, reused for both sending and
    /// receiving speed to avoid allocations per sync.
    /// </summary>
    private static SpeedwayArcadeGameSpeedPacket SpeedPacket = new SpeedwayArcadeGameSpeedPacket();
    private static WaitForFixedUpdate WaitForFixedUpdate = new WaitForFixedUpdate();

    /// <summary>
    /// Raised with the new whole-second score, only on the machine whose local player is playing.
    /// </summary>
    public static event System.Action<SpeedwayArcadeGame, int> onScoreUpdated = null;

    /// <summary>
    /// Server-targeted RPCs that only the current player should send use ValidateClient; RPCs sent
    /// to clients are accepted only from the server.
    /// </summary>
    protected override void RegisterRPCs(HawkNetworkObject networkObject)
    {
        base.RegisterRPCs(networkObject);

        RPC_SERVER_REQUEST_ENTER = networkObject.RegisterRPC(ServerRequestEnter);
        RPC_SERVER_REQUEST_EXIT = networkObject.RegisterRPC(ServerRequestExit, ValidateClient);
        RPC_CLIENT_ENTERED_EXITED = networkObject.RegisterRPC(ClientEnterExited, RPCValidateMask.Server);
        RPC_CLIENT_ENTERED = networkObject.RegisterRPC(ClientEntered, RPCValidateMask.Server);
        RPC_CLIENT_EXITED = networkObject.RegisterRPC(ClientExited, RPCValidateMask.Server);
        RPC_SERVER_RELIABLE_INPUT = networkObject.RegisterRPC(ServerReliableInput, ValidateClient);
        RPC_CLIENT_MOVED = networkObject.RegisterRPC(ClientMoved, RPCValidateMask.Server);
        RPC_CLIENT_SET_SPEED = networkObject.RegisterRPC(ClientSetSpeed, RPCValidateMask.Server);
        RPC_CLIENT_SET_SCORE = networkObject.RegisterRPC(ClientSetScore, RPCValidateMask.Server);
        RPC_CLIENT_BULLET_SPAWNED = networkObject.RegisterRPC(ClientBulletSpawned, RPCValidateMask.Server);
        RPC_CLIENT_BULLET_DESTROYED = networkObject.RegisterRPC(ClientBulletDestroyed, RPCValidateMask.Server);
    }

    /// <summary>
    /// Runs once networking is ready: caches the start speed, hooks the interactable and starts the
    /// idle music loop if one is configured.
    /// </summary>
    protected override void NetworkStart(HawkNetworkObject networkObject)
    {
        base.NetworkStart(networkObject);
        
        // Captured before any simulation changes currentSpeed, so every run restarts from the same
        // speed.
        startSpeed = currentSpeed;
        actionInteract.onInteract += OnInteract;
        actionInteract.isAllowedToInteract.AddCallback(IsAllowedToInteract);

        if (!string.IsNullOrEmpty(idleMusicPath) && !musicInstance.isValid())
        {
            musicInstance = WobblySoundRoomManager.CreateInstance(soundRoom, idleMusicPath, 1.0f);
            musicInstance.set3DAttributes(transform.position.To3DAttributes());
            musicInstance.start();
        }
    }

    /// <summary>
    /// On the server, a seated player is run through the exit cleanup first; then any remaining
    /// bullets are destroyed over the network and both sound instances are stopped at once and
    /// released.
    /// </summary>
    protected override void OnDestroy()
    {
        base.OnDestroy();

        if (networkObject != null && networkObject.IsServer())
        {
            if (currentController)
            {
                OnServerPlayerExited(currentController);
            }
        }

        foreach (var spawn in spawnedBullets)
        {
            if (spawn)
            {
                spawn.networkObject.Destroy();
            }
        }

        if (musicInstance.isValid())
        {
            musicInstance.stop(STOP_MODE.IMMEDIATE);
            WobblySoundRoomManager.ReleaseInstance(soundRoom, musicInstance);
        }

        if (bikeInstance.isValid())
        {
            bikeInstance.stop(STOP_MODE.IMMEDIATE);
            WobblySoundRoomManager.ReleaseInstance(soundRoom, bikeInstance);
        }

        spawnedBullets.Clear();
        spawnedBullets = null;
    }

    /// <summary>
    /// Any player's interaction becomes an enter request to the server carrying that player's
    /// network ID; the server decides whether the seat is free.
    /// </summary>
    private void OnInteract(PlayerController controller)
    {
        if (networkObject != null)
        {
            networkObject.SendRPC(
                RPC_SERVER_REQUEST_ENTER,
                RPCRecievers.Server,
                controller.networkObject.GetNetworkID());
        }
    }

    /// <summary>
    /// Server loop: after startUpDelay, speed rises by acceleration per second up to maxSpeed each
    /// frame, bullets spawn on a shrinking interval, and speed is broadcast about ten times a
    /// second.
    /// </summary>
    private IEnumerator SimulateGame_Server()
    {
        yield return new WaitForSeconds(startUpDelay);
        
        float time = Time.time;
        float timeSinceLastSpeedSync = Time.time;
        // Resets speed so a new run does not continue from where the previous one stopped.
        currentSpeed = startSpeed;
        // Extra spawn delay that drains by 0.1 per second, so it reaches zero ten seconds in.
        float spawnBuildUp = 1.0f;
        
        while (true)
        {
            yield return null;
            
            // Progress from start to max speed scaled to 0 to 0.2, computed from the speed before
            // this frame's increase; with the defaults of 1 and 10, a speed of 5.5 gives 0.1.
            float interp = ((currentSpeed - startSpeed) / (maxSpeed - startSpeed)) * 0.2f;
            currentSpeed += Time.deltaTime * acceleration;
            if (currentSpeed > maxSpeed)
            {
                currentSpeed = maxSpeed;
            }
            spawnBuildUp -= Time.deltaTime * 0.1f;
            if (spawnBuildUp < 0.0f)
            {
                spawnBuildUp = 0.0f;
            }

            // Spawn interval is 0.5 + spawnBuildUp - interp: 1.5 seconds at the start, falling to
            // 0.3 seconds once the build-up has drained and max speed is reached.
            if (Time.time - time >= (0.5f + spawnBuildUp - interp))
            {
                time = Time.time;
                ServerSpawnBullet();
            }

            // Speed goes out unreliably because each sync replaces the last one, so a lost packet
            // only delays the update.
            if (Time.time - timeSinceLastSpeedSync > 0.1f)
            {
                timeSinceLastSpeedSync = Time.time;
                SpeedPacket.speed = currentSpeed;
                networkObject.SendRPCUnreliable(
                    RPC_CLIENT_SET_SPEED,
                    RPCRecievers.All,
                    SpeedPacket.SerializeNonAlloc());
            }
        }
    }

    /// <summary>
    /// Server-side per-bullet movement, run on the bullet's own behaviour so it ends when that
    /// object is destroyed.
    /// </summary>
    private IEnumerator SimulateBullet(HawkNetworkBehaviour bullet, SpeedwayArcadeGameBulletLine bulletLine)
    {
        if (!bullet)
        {
            yield return null;
        }

        Rigidbody rigidbody = bullet.GetComponent<Rigidbody>();
        while (true)
        {
            yield return WaitForFixedUpdate;

            // Stops the loop once the bullet's Rigidbody is gone after the bullet was destroyed.
            if (!rigidbody)
            {
                break;
            }

            // dir points from the bullet to the line end and bulletDir from line start to end;
            // they agree until the bullet passes the end, when the dot product turns negative and
            // the bullet is removed.
            Vector3 pos = rigidbody.position;
            Vector3 end = bulletLine.end.position;
            Vector3 dir = (end - pos).normalized;
            Vector3 bulletDir = (end - bulletLine.start.position).normalized;
            if (Vector3.Dot(dir, bulletDir) < 0.0f)
            {
                ServerDestroyBullet(bullet);
                continue;
            }

            // Moves the bullet toward the end at the shared game speed, so bullets speed up
            // together with the run.
            pos += dir * Time.fixedDeltaTime * currentSpeed;
            rigidbody.MovePosition(pos);

            // A hit removes the bullet and asks for the current player's exit, which ends the run
            // and respawns them.
            if (Vector3.Distance(pos, playerHitTransform.position) < playerHitRadius)
            {
                ServerDestroyBullet(bullet);
                ClientRequestExit(currentController);
            }
        }
    }

    /// <summary>
    /// Removes a bullet from tracking, vanishes it and tells every machine to play the destroy
    /// sound.
    /// </summary>
    private void ServerDestroyBullet(HawkNetworkBehaviour bullet)
    {
        if (bullet)
        {
            // Swap-back removal does not keep list order, which is fine because the list is only
            // used for cleanup.
            spawnedBullets.RemoveSwapBack(bullet);
            
            VanishComponent.VanishAndDestroy(bullet.gameObject);

            if (networkObject != null)
            {
                networkObject.SendRPCUnreliable(
                    RPC_CLIENT_BULLET_DESTROYED,
                    RPCRecievers.All);
            }
        }
    }

    /// <summary>
    /// Server only; spawns one random bullet prefab at the start of one random line, and does
    /// nothing if either array is missing or empty.
    /// </summary>
    private void ServerSpawnBullet()
    {
        if (networkObject == null ||
            !networkObject.IsServer())
        {
            return;
        }

        if (bulletPrefabs == null ||
            bulletPrefabs.Length == 0)
        {
            return;
        }

        if (bulletLines == null ||
            bulletLines.Length == 0)
        {
            return;
        }
        
        int bulletPrefabIndex = UnityEngine.Random.Range(0, bulletPrefabs.Length);
        int lineIndex = UnityEngine.Random.Range(0, bulletLines.Length);
        AssetReference bulletPrefab = bulletPrefabs[bulletPrefabIndex];
        if (bulletPrefab != null && bulletPrefab.RuntimeKeyIsValid())
        {
            SpeedwayArcadeGameBulletLine line = bulletLines[lineIndex];
            // Spawning completes in a callback, so the player may have left meanwhile; that case
            // is checked before the bullet is tracked.
            NetworkPrefab.SpawnNetworkPrefab(bulletPrefab, (x) =>
            {
                if (x)
                {
                    // A bullet arriving after the run ended is destroyed at once instead of being
                    // simulated.
                    if (!currentController)
                    {
                        x.networkObject.Destroy();
                        return;
                    }

                    spawnedBullets.Add(x);

                    if (networkObject != null)
                    {
                        networkObject.SendRPCUnreliable(
                            RPC_CLIENT_BULLET_SPAWNED,
                            RPCRecievers.All);
                    }
                    
                    x.StartCoroutine(SimulateBullet(x, line));
                }
            },
            line.start.position,
            line.start.rotation);
        }
    }

    /// <summary>
    /// Client-side presentation loop started on occupation: scrolls and fades in the floor and
    /// counts the score locally from elapsed time rather than from the network.
    /// </summary>
    private IEnumerator SimulateVisuals()
    {
        // Local smoothed copy of the speed, shadowing the field so network speed jumps blend in
        // instead of snapping the scroll.
        float currentSpeed = this.currentSpeed;
        
        if (floorPropertyBlock == null)
        {
            floorPropertyBlock = new MaterialPropertyBlock();
        }

        float timeSinceStarted = Time.time;
        float yOffset = 0.0f;
        float scoreTime = 0.0f;
        int currentScore = 0;
        
        if (scoreText)
        {
            scoreText.text = currentScore.ToString();
        }

        while (true)
        {
            yield return null;

            // Offset grows by speed times time times floorOffsetYMul; at speed 10 and 0.01 that is
            // 0.1 per second, applied negated to the shader.
            yOffset += currentSpeed * Time.deltaTime * floorOffsetYMul;
            // Moves the smoothed speed a fraction of the way to the networked speed each frame,
            // about 5 times deltaTime of the gap.
            currentSpeed = Mathf.Lerp(currentSpeed, this.currentSpeed, Time.deltaTime * 5.0f);
            floorPropertyBlock.SetFloat(Shader_OffsetY, -yOffset);

            // Fade rises from 0 to 1 over the first second; Mathf.Lerp clamps t, so it stays at 1
            // afterwards.
            float t = (Time.time - timeSinceStarted) / 1.0f;
            float visibility = Mathf.Lerp(0.0f, 1.0f, t);
            floorPropertyBlock.SetFloat(Shader_Fade, visibility);
            
            floorRenderer.SetPropertyBlock(floorPropertyBlock);

            // Score counts whole seconds after startUpDelay; with a delay of 1, 3.5 seconds after
            // the start shows a score of 2.
            if (Time.time - timeSinceStarted >= startUpDelay)
            {
                scoreTime += Time.deltaTime;
            }

            int newScore = (int)scoreTime;
            if (newScore != currentScore)
            {
                currentScore = newScore;
                if (scoreText)
                {
                    scoreText.text = currentScore.ToString();
                }

                // Only the machine whose own player is seated raises the score event.
                if (currentController)
                {
                    if (currentController.IsLocal())
                    {
                        onScoreUpdated?.Invoke(this, currentScore);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Runs only on the seated player's own machine; each frame, a press of the positive Horizontal
    /// direction sends a right move, otherwise a negative press sends a left move, so right wins if
    /// both occur in one frame.
    /// </summary>
    private IEnumerator SimulateClientInput(PlayerController playerController)
    {
        PlayerControllerInputManager inputManager = playerController.GetPlayerControllerInputManager();
        if (inputManager)
        {
            var rewiredPlayer = inputManager.GetRewiredPlayer();
            if (rewiredPlayer != null)
            {
                while (true)
                {
                    yield return null;

                    if (rewiredPlayer.GetButtonDown("Horizontal"))
                    {
                        SpeedwayArcadeGameInput input = new SpeedwayArcadeGameInput();
                        input.bRight = true;
                        networkObject.SendRPC(
                            RPC_SERVER_RELIABLE_INPUT,
                            RPCRecievers.All,
                            input.SerializeNonAlloc());
                    }
                    else if (rewiredPlayer.GetNegativeButtonDown("Horizontal"))
                    {
                        SpeedwayArcadeGameInput input = new SpeedwayArcadeGameInput();
                        input.bLeft = true;
                        networkObject.SendRPC(
                            RPC_SERVER_RELIABLE_INPUT,
                            RPCRecievers.All,
                            input.SerializeNonAlloc());
                    }
                }
            }
        }
    }

    /// <summary>
    /// Asks for the given player to leave; the server ignores the request unless that player is the
    /// one seated.
    /// </summary>
    public void ClientRequestExit(PlayerController controller)
    {
        if (networkObject == null)
        {
            return;
        }

        if (!controller)
        {
            return;
        }

        networkObject.SendRPC(
            RPC_SERVER_REQUEST_EXIT,
            RPCRecievers.All,
            controller.networkObject.GetNetworkID());
    }

    private void OnServerPlayerEntered(PlayerController controller)
    {
        currentController = controller;
        controller.onPlayerDestroyed += OnPlayerDestroyed;
        // Sent only to the owner of the player, which starts local input in ClientEntered.
        networkObject.SendRPC(RPC_CLIENT_ENTERED, controller.networkObject.GetOwner(), controller.networkObject.GetNetworkID());
        
        PlayerCharacter playerCharacter = controller.GetPlayerCharacter();
        if (playerCharacter)
        {
            CharacterCustomize playerCharacterCustomize = playerCharacter.GetPlayerCharacterCustomize();
            if (playerCharacterCustomize && npcCustomize)
            {
                npcCustomize.SetClothesData(playerCharacterCustomize.GetClothesData());
                VanishComponent.SetVisible(npcCustomize.gameObject, true);
                PlayerCharacter.FakeHide(playerCharacter, transform);
            }
        }

        if (cameraFocus)
        {
            controller.SetOwnerCameraFocus(cameraFocus, true);
        }

        // Stops any previous run so two simulation loops never drive speed and spawns at once.
        if (simulateGameServerCoroutine != null)
        {
            StopCoroutine(simulateGameServerCoroutine);
            simulateGameServerCoroutine = null;
        }
        simulateGameServerCoroutine = StartCoroutine(SimulateGame_Server());
        
        // Broadcasts occupied with the current timestep; the true flag marks it as buffered, as
        // ServerPlayerExited later clears it with ClearBuffered, so clients that join mid-game
        // also switch to the playing state.
        networkObject.SendRPC(
            RPC_CLIENT_ENTERED_EXITED,
            true,
            RPCRecievers.AllClients,
            HawkNetworkManager.DefaultInstance.GetTimestep(),
            true);
    }

    private void OnServerPlayerExited(PlayerController controller)
    {
        controller.onPlayerDestroyed -= OnPlayerDestroyed;
        if (simulateGameServerCoroutine != null)
        {
            StopCoroutine(simulateGameServerCoroutine);
            simulateGameServerCoroutine = null;
        }
        foreach (HawkNetworkBehaviour spawn in spawnedBullets)
        {
            if (spawn)
            {
                VanishComponent.VanishAndDestroy(spawn.gameObject);
            }
        }
        spawnedBullets.Clear();
        // Sent to the owner only, matching the ClientEntered message sent on entry.
        networkObject.SendRPC(RPC_CLIENT_EXITED, controller.networkObject.GetOwner(), controller.networkObject.GetNetworkID());
        if (npcCustomize)
        {
            VanishComponent.SetVisible(npcCustomize.gameObject, false);
        }
        currentController = null;
    }

    /// <summary>
    /// If the seated player is destroyed, the run ends through the normal exit path.
    /// </summary>
    private void OnPlayerDestroyed(PlayerController playerController, PlayerCharacter playerCharacter)
    {
        if (currentController)
        {
            ServerPlayerExited(currentController);
        }
    }

    /// <summary>
    /// Ends the run for the seated player on the server only; requests for anyone else are ignored.
    /// </summary>
    private void ServerPlayerExited(PlayerController playerController)
    {
        if (playerController != currentController)
        {
            return;
        }

        if (networkObject == null ||
            !networkObject.IsServer())
        {
            return;
        }

        // Free state goes out with a fresh timestep so clients apply it over the earlier occupied
        // message.
        networkObject.SendRPC(
            RPC_CLIENT_ENTERED_EXITED,
            RPCRecievers.All,
            HawkNetworkManager.DefaultInstance.GetTimestep(),
            false);
        // Drops the buffered occupied message so players who join later do not see the seat as
        // taken.
        networkObject.ClearBuffered(RPC_CLIENT_ENTERED_EXITED);

        OnServerPlayerExited(currentController);

        // Puts the player back into the world at the configured spawn point through the current
        // gamemode.
        if (spawnPoint)
        {
            BaseGamemode gamemode = GameInstance.Instance.GetGamemode();
            if (gamemode)
            {
                gamemode.RespawnPlayerCharacter(playerController, spawnPoint, true);
            }
        }
    }

    /// <summary>
    /// Shifts the lane index by one on the server within the ends of bikePositions; for example,
    /// with three lanes and bikePos 0, a left move changes nothing and sends no sound RPC.
    /// </summary>
    private void ServerMoveBike(sbyte direction)
    {
        if (networkObject == null ||
            !networkObject.IsServer())
        {
            return;
        }

        bool bMoved = false;
        if (direction < 0)
        {
            if (bikePos > 0)
            {
                bikePos--;
                bMoved = true;
            }
        }
        else
        {
            if (bikePos < bikePositions.Length - 1)
            {
                bikePos++;
                bMoved = true;
            }
        }

        // The bike is moved and the move sound broadcast only if the index changed and the target
        // lane exists.
        if (bikePositions.Length > 0 && bMoved)
        {
            Transform targetTransform = bikePositions[bikePos];
            if (targetTransform && bikeRigidbody)
            {
                bikeRigidbody.MovePosition(targetTransform.position);
                networkObject.SendRPC(
                    RPC_CLIENT_MOVED,
                    RPCRecievers.All);
            }
        }
    }

    /// <summary>
    /// Applied on every machine, the server included, so bullet movement and visuals use the same
    /// speed.
    /// </summary>
    private void ClientSetSpeed(HawkNetReader reader, HawkRPCInfo info)
    {
        SpeedPacket.Deserialize(reader.ReadBytesAndSize());
        currentSpeed = SpeedPacket.speed;

        if (bikeInstance.isValid())
        {
            // Bike sound parameter is the speed as a fraction of max; a speed of 5 with maxSpeed
            // 10 gives 0.5.
            float bikeSpeed = currentSpeed / maxSpeed;
            bikeInstance.setParameterByName("Speed", bikeSpeed);
        }
    }

    /// <summary>
    /// Both flags are checked, so a packet with left and right set moves the bike out and back
    /// within one message.
    /// </summary>
    private void ServerReliableInput(HawkNetReader reader, HawkRPCInfo info)
    {
        SpeedwayArcadeGameInput input = reader.ReadBytesAndSize().Deserialize<SpeedwayArcadeGameInput>();
        if (input.bLeft)
        {
            ServerMoveBike(-1);
        }

        if (input.bRight)
        {
            ServerMoveBike(1);
        }
    }

    /// <summary>
    /// Accepts the host always; other senders pass only when a player is seated and the sender owns
    /// that player.
    /// </summary>
    private bool ValidateClient(HawkRPCValidateInfo validateInfo)
    {
        if (validateInfo.sender.IsHost)
        {
            return true;
        }

        if (!currentController)
        {
            return false;
        }

        return currentController.networkObject.GetOwner() == validateInfo.sender;
    }

    /// <summary>
    /// Shows the final score received from the server when a run ends.
    /// </summary>
    private void ClientSetScore(HawkNetReader reader, HawkRPCInfo info)
    {
        if (scoreText)
        {
            scoreText.text = reader.ReadInt32().ToString();
        }
    }
    
    private void ClientBulletDestroyed(HawkNetReader reader, HawkRPCInfo info)
    {
        if (!string.IsNullOrEmpty(bulletDestroyOneshot))
        {
            WobblySoundRoomManager.PlayOneShot(soundRoom, bulletDestroyOneshot, transform.position);
        }
    }

    private void ClientBulletSpawned(HawkNetReader reader, HawkRPCInfo info)
    {
        if (!string.IsNullOrEmpty(bulletSpawnOneshot))
        {
            WobblySoundRoomManager.PlayOneShot(soundRoom, bulletSpawnOneshot, transform.position);
        }
    }

    /// <summary>
    /// Resolves the seated player from the ID the server sent and, if it is local, restarts the
    /// input loop.
    /// </summary>
    private void ClientEntered(HawkNetReader reader, HawkRPCInfo info)
    {
        currentController = GameInstance.Instance.GetPlayerControllerByNetworkID(reader.ReadUInt32());
        if (currentController)
        {
            if (currentController.IsLocal())
            {
                if (simulateClientInputCoroutine != null)
                {
                    StopCoroutine(simulateClientInputCoroutine);
                    simulateClientInputCoroutine = null;
                }
                simulateClientInputCoroutine = StartCoroutine(SimulateClientInput(currentController));
            }
        }
    }

    /// <summary>
    /// Forgets the seated player on this client and stops sending input.
    /// </summary>
    private void ClientExited(HawkNetReader reader, HawkRPCInfo info)
    {
        currentController = null;
        if (simulateClientInputCoroutine != null)
        {
            StopCoroutine(simulateClientInputCoroutine);
            simulateClientInputCoroutine = null;
        }
    }

    /// <summary>
    /// Looks up the player named in the request and exits them if they are the one seated.
    /// </summary>
    private void ServerRequestExit(HawkNetReader reader, HawkRPCInfo info)
    {
        PlayerController playerController = GameInstance.Instance.GetPlayerControllerByNetworkID(reader.ReadUInt32());
        if (playerController)
        {
            ServerPlayerExited(playerController);
        }
    }

    /// <summary>
    /// Plays the lane-change sound at the bike's position.
    /// </summary>
    private void ClientMoved(HawkNetReader reader, HawkRPCInfo info)
    {
        if (!string.IsNullOrEmpty(movedOneshot))
        {
            WobblySoundRoomManager.PlayOneShot(soundRoom, movedOneshot, bikeRigidbody.position);
        }
    }

    /// <summary>
    /// Server entry check: the seat must be free both by the replicated flag and by the server's
    /// own controller reference.
    /// </summary>
    private void ServerRequestEnter(HawkNetReader reader, HawkRPCInfo info)
    {
        if (bOccupied)
        {
            return;
        }

        if (currentController)
        {
            return;
        }

        PlayerController playerController = GameInstance.Instance.GetPlayerControllerByNetworkID(reader.ReadUInt32());
        if (playerController)
        {
            OnServerPlayerEntered(playerController);
        }
    }

    /// <summary>
    /// Applies the replicated occupied or free state; the payload is read as timestep then flag, in
    /// the order the server writes it.
    /// </summary>
    private void ClientEnterExited(HawkNetReader reader, HawkRPCInfo info)
    {
        ulong timestep = reader.ReadUInt64();
        // Older messages are ignored, while one with an equal timestep is still applied.
        if (occupiedTimestep > timestep)
        {
            return;
        }

        occupiedTimestep = timestep;
        bOccupied = reader.ReadBoolean();
        if (bOccupied)
        {
            if (simulateVisualsCoroutine == null)
            {
                simulateVisualsCoroutine = StartCoroutine(SimulateVisuals());
            }

            if (!string.IsNullOrEmpty(startupOneshot))
            {
                WobblySoundRoomManager.PlayOneShot(soundRoom, startupOneshot, transform.position);
            }

            // Fades out and releases the idle loop, then clears the handle so the check below sees
            // it invalid and starts the game music.
            if (musicInstance.isValid())
            {
                musicInstance.stop(STOP_MODE.ALLOWFADEOUT);
                WobblySoundRoomManager.ReleaseInstance(soundRoom, musicInstance);
                musicInstance.clearHandle();
            }

            if (!musicInstance.isValid() && !string.IsNullOrEmpty(musicPath))
            {
                musicInstance = WobblySoundRoomManager.CreateInstance(soundRoom, musicPath, 1.0f);
                musicInstance.set3DAttributes(transform.position.To3DAttributes());
                musicInstance.start();
            }

            // Starts the bike engine loop once; its Speed parameter is set later in
            // ClientSetSpeed.
            if (!bikeInstance.isValid() && !string.IsNullOrEmpty(bikeSoundPath))
            {
                bikeInstance = WobblySoundRoomManager.CreateInstance(soundRoom, bikeSoundPath, 1.0f);
                bikeInstance.set3DAttributes(transform.position.To3DAttributes());
                bikeInstance.start();
            }
        }
        else
        {
            // Free state: plays the fail sound, stops game music and the bike loop, and restarts
            // the idle loop.
            if (!string.IsNullOrEmpty(failedOneshot))
            {
                WobblySoundRoomManager.PlayOneShot(soundRoom, failedOneshot, transform.position);
            }

            if (musicInstance.isValid())
            {
                musicInstance.stop(STOP_MODE.ALLOWFADEOUT);
                WobblySoundRoomManager.ReleaseInstance(soundRoom, musicInstance);
                musicInstance.clearHandle();
            }

            if (bikeInstance.isValid())
            {
                bikeInstance.stop(STOP_MODE.ALLOWFADEOUT);
                WobblySoundRoomManager.ReleaseInstance(soundRoom, bikeInstance);
                bikeInstance.clearHandle();
            }
            
            if (!musicInstance.isValid() && !string.IsNullOrEmpty(idleMusicPath))
            {
                musicInstance = WobblySoundRoomManager.CreateInstance(soundRoom, idleMusicPath, 1.0f);
                musicInstance.set3DAttributes(transform.position.To3DAttributes());
                musicInstance.start();
            }

            // The server turns the displayed score back into a number and sends it flagged true,
            // to the server and all clients, so everyone shows the same final score.
            if (networkObject.IsServer())
            {
                if (int.TryParse(scoreText.text, out int score))
                {
                    networkObject.SendRPC(
                        RPC_CLIENT_SET_SCORE,
                        true,
                        RPCRecievers.Server | RPCRecievers.AllClients,
                        score);
                }
            }
            
            // Stops the visuals loop and resets the fade to 0 so the floor is hidden while the
            // game is idle.
            if (simulateVisualsCoroutine != null)
            {
                StopCoroutine(simulateVisualsCoroutine);
                simulateVisualsCoroutine = null;
            }

            if (floorPropertyBlock != null && floorRenderer)
            {
                floorPropertyBlock.SetFloat(Shader_Fade, 0.0f);
                floorRenderer.SetPropertyBlock(floorPropertyBlock);
            }
        }
    }

    /// <summary>
    /// Hides the interaction for everyone while the replicated occupied flag is set.
    /// </summary>
    private bool IsAllowedToInteract(PlayerController controller)
    {
        return !bOccupied;
    }

    /// <summary>
    /// Shows the hit radius in the editor so playerHitRadius can be tuned against the bike.
    /// </summary>
    private void OnDrawGizmos()
    {
        Gizmos.color = Color.yellow;
        if (playerHitTransform)
        {
            Gizmos.DrawWireSphere(playerHitTransform.position, playerHitRadius);
        }
    }
}
