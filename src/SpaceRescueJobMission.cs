/*
 * Runs a networked co-op job in which players dock with a generated ship, put out its fires,
 * deliver its wobblies to rescue points, restore power in its power rooms, press every undock
 * button and escape before a timer ends. Once the intro has moved players aboard, the server
 * generates the ship and subscribes to the flames, power rooms, rescue points and undock buttons
 * it finds. Each of those events re-runs ServerMissionStateCheck, which moves the shared job state
 * from Docking through FireAndRescue to Escape. Progress counters travel to clients in one job
 * information message, from which each client rebuilds its on-screen objective. Alarms and stage
 * sounds play on clients through server RPCs, and each player's outfit, saved position and money
 * reward are handled as they join and leave.
 */
using FMODUnity;
using HawkNetworking;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Localization;
using UnityEngine.Localization.Tables;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.SceneManagement;

/// <summary>
/// Most logic runs only on the server; the client RPC handlers and OnClientJob* overrides handle
/// the local sounds, objective text and cutscene display.
/// </summary>
internal class SpaceRescueJobMission : JobMission
{
    /// <summary>
    /// Status key handed to the rich presence display in ApplyRichPresence.
    /// </summary>
    private const string Key_Status_SpaceRescueJob = "#Status_Space_ShipRescueJob";

    /// <summary>
    /// RPC ids returned by RegisterRPCs and later passed to SendRPC; they hold no meaningful id
    /// until registration has run.
    /// </summary>
    private byte RPC_CLIENT_FIRE_TAKENOUT;
    private byte RPC_CLIENT_WOBBLY_RESCUED;
    private byte RPC_CLIENT_SET_ALARM_ACTIVE;
    private byte RPC_CLIENT_SET_UNDOCK_ACTIVE;

    [Header("Settings")]
    [SerializeField]
    private SpaceRescueJobCutscene introCutscene;
    [SerializeField]
    private SpaceRescueDungeonGenerator generator;
    [SerializeField]
    private LocalizedString objectiveText_Docking;
    [SerializeField]
    private LocalizedString objectiveText_FireAndRescue;
    [SerializeField]
    private LocalizedString objectiveText_Undocking_Button;
    [SerializeField]
    private LocalizedString objectiveText_Undocking_ReturnToShip;
    /// <summary>
    /// Supplies base fire and wobbly counts, their per-player multipliers and the money paid for
    /// each objective and for escaping.
    /// </summary>
    [SerializeField]
    private SpaceRescueJobSettings jobSettings;
    [SerializeField]
    private AssetReference rescueTopPrefab;
    [SerializeField]
    private AssetReference rescueBottomPrefab;
    /// <summary>
    /// Indexed by the player's position in controllersOnJob, wrapping with modulo so more players
    /// than colours reuse colours.
    /// </summary>
    [SerializeField]
    private Color[] playerTintColors;
    [SerializeField]
    private SoundRoomData soundRoom_For2DSounds;

    /// <summary>
    /// Length the mission timer is reset to once every undock button is pressed; cast to ulong when
    /// applied, so any fractional part is dropped (60.9 becomes 60).
    /// </summary>
    [SerializeField]
    private float escapeSeconds = 60;

    [Header("Sounds")]
    [SerializeField]
    [EventRef]
    private string fireTakenoutOneshot = "event:/UI/UI_Space_Job_Task_StageComplete";
    [SerializeField]
    [EventRef]
    private string wobblyRescuedOneshot = "event:/UI/UI_Space_Job_Task_StageComplete";
    [SerializeField]
    [EventRef]
    private string shipAlarm2d = "event:/Objects_Space/SpaceRescueJob/Objects_2D_Space_SpaceRescue_ShipAlarm";
    [SerializeField]
    [EventRef]
    private string undockSound2d = "event:/Objects_Space/SpaceRescueJob/Objects_2D_Space_SpaceRescue_UndockingAlarm";

    /// <summary>
    /// Non-null while the intro is running; Generate waits for it to become null before starting
    /// the docking cutscene, and objective text and cutscene show/hide check it.
    /// </summary>
    private Coroutine introCutsceneCoroutine;
    /// <summary>
    /// Found only after undocking is triggered in the Escape state, so the timer callback and the
    /// exit bonus both treat a missing value as "not in the escape area".
    /// </summary>
    private SpaceRescueDungeonRoomStartUndocking undockingEscape;
    private SpaceRescueDungeonRoomPower[] powerRooms;
    private SpaceRescueDungeonRoomStartDocking dockingCutscene;
    private JobMissionTimer missionTimer;

    private SpaceRescueJobInformation jobInformation = new SpaceRescueJobInformation();

    /// <summary>
    /// Position and rotation captured when a player joins, used to put them back when they leave
    /// and then removed.
    /// </summary>
    private Dictionary<PlayerController, SpaceRescuePreviousData> previousCharacterData = new Dictionary<PlayerController, SpaceRescuePreviousData>();

    private List<SpaceRescueDungeonRoomUndockButton> undockButtons = new List<SpaceRescueDungeonRoomUndockButton>();

    /// <summary>
    /// A controller's first spawn during the job gets the rescue outfit; any later spawn of the
    /// same controller fails the job for that player.
    /// </summary>
    private HashSet<PlayerController> controllersAlreadySpawned = new HashSet<PlayerController>();

    /// <summary>
    /// Client-side alarm loops; created by the alarm RPC handlers and stopped, released and cleared
    /// by those handlers, by OnClientJobFinished and by OnDestroy.
    /// </summary>
    private FMOD.Studio.EventInstance shipAlarmInstance;
    private FMOD.Studio.EventInstance undockSoundInstance;

    /// <summary>
    /// Last values read by the client RPC handlers; the server setters compare against them to skip
    /// sending a value that is already in effect.
    /// </summary>
    private bool bUndockAlarmActive;
    private bool bAlarmActive;

    private int startingPlayerCount;

    private List<SpaceRescueDungeonAirLockScreen> airLockScreens = new List<SpaceRescueDungeonAirLockScreen>();

    /// <summary>
    /// Time.time when docking completed; zero means docking never finished, which withholds all
    /// rewards.
    /// </summary>
    private float timeSinceGenerated = 0;

    protected override void Awake()
    {
        base.Awake();

        // Set after base.Awake so this value replaces whatever the base class assigned.
        maxPlayers = 4;
    }

    protected override void RegisterRPCs(HawkNetworkObject networkObject)
    {
        base.RegisterRPCs(networkObject);

        // The returned byte ids are kept so SendRPC can address each handler later.
        RPC_CLIENT_FIRE_TAKENOUT = networkObject.RegisterRPC(ClientFireTakenOut, RPCValidateMask.Server);
        RPC_CLIENT_WOBBLY_RESCUED = networkObject.RegisterRPC(ClientRescuedWobbly, RPCValidateMask.Server);
        RPC_CLIENT_SET_ALARM_ACTIVE = networkObject.RegisterRPC(ClientSetAlarmActive, RPCValidateMask.Server);
        RPC_CLIENT_SET_UNDOCK_ACTIVE = networkObject.RegisterRPC(ClientSetUndockActive, RPCValidateMask.Server);
    }

    protected override void NetworkStart(HawkNetworkObject networkObject)
    {
        base.NetworkStart(networkObject);

        // The timer is optional; when present, its finish callback asks
        // OnTimerFinishedShouldJobSuccess per player whether the run counts as a success.
        missionTimer = GetComponent<JobMissionTimer>();
        if (missionTimer)
        {
            missionTimer.onTimerFinishedShouldJobSuccess += OnTimerFinishedShouldJobSuccess;
        }

        // The intro starts on every peer, while ship generation in NetworkPost starts only on the
        // server.
        introCutsceneCoroutine = StartCoroutine(IntroCutscene());
    }

    protected override void NetworkPost(HawkNetworkObject networkObject)
    {
        base.NetworkPost(networkObject);

        if (generator)
        {
            // Flame totals are recorded wherever this event fires, but only the server counts
            // flames being put out.
            generator.onFlamesSpawned += OnFlamesSpawned;
        }

        if (networkObject.IsServer())
        {
            StartCoroutine(Generate());
        }
    }

    private void OnFlamesSpawned(SpaceRescueDungeonGenerator generator, BurningFlame[] burningFlames)
    {
        // Stored as a byte, so a flame count above 255 wraps around (300 would be stored as 44).
        jobInformation.flamesCountOutOf = (byte)burningFlames.Length;
        foreach (var burningFlame in burningFlames)
        {
            burningFlame.onTakenOut += OnFlameTakenOut;
        }
    }

    private void OnFlameTakenOut(BurningFlame flame)
    {
        // Only the server counts, so each flame adds to the total once regardless of how many
        // peers see it go out.
        if (!networkObject.IsServer())
        {
            return;
        }

        // The stage-complete sound RPC goes to the owner of each job player rather than to every
        // peer.
        jobInformation.flamesCount++;

        IterateControllersOnJob(x => {
            networkObject.SendRPC(RPC_CLIENT_FIRE_TAKENOUT, x.networkObject.GetOwner());
        });

        // Counters are sent before the state check; if the check advances to Escape, that change
        // reaches clients with the next information send.
        ServerSendJobInformation();
        ServerMissionStateCheck();
    }

    protected override void OnDisable()
    {
        base.OnDisable();

        if (UnitySingleton<MusicManager>.InstanceExists)
        {
            // Resets the outro music parameter so a value of 1 set during undocking does not carry
            // past this mission.
            UnitySingleton<MusicManager>.GetRawInstance().SetParameterByName("SpaceRescue_OutroTrigger", 0);
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        if (generator)
        {
            // The generated ship is torn down together with the mission.
            generator.ServerDestroy();
        }

        // Same stop, release and clear sequence used elsewhere; clearing the handle makes isValid
        // false so a later path will not release it twice.
        if (shipAlarmInstance.isValid())
        {
            shipAlarmInstance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
            WobblySoundRoomManager.ReleaseInstance(soundRoom_For2DSounds, shipAlarmInstance);
            shipAlarmInstance.clearHandle();
        }

        if (undockSoundInstance.isValid())
        {
            undockSoundInstance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
            WobblySoundRoomManager.ReleaseInstance(soundRoom_For2DSounds, undockSoundInstance);
            undockSoundInstance.clearHandle();
        }
    }

    private bool OnTimerFinishedShouldJobSuccess(PlayerController controller)
    {
        // Success requires the Escape state, an undocking area already found, and the player
        // standing inside it; any other case reports failure.
        if (jobInformation.jobState == SpaceRescueJobState.Escape && undockingEscape && undockingEscape.IsPlayerInEscapeArea(controller))
        {
            return true;
        }

        return false;
    }

    private IEnumerator Generate()
    {
        // wait a frame before generating
        yield return null;

        // Without a generator nothing is generated or wired, so the job stays in the Docking
        // state.
        if (!generator)
        {
            yield break;
        }

        SpaceRescueDungeonGeneratorInfo info = new SpaceRescueDungeonGeneratorInfo();

        int numPlayers = controllersOnJob.Count;
        if (numPlayers == 1)
        {
            // One player gets the base counts unchanged from the settings.
            info.amountOfFires = jobSettings.fireCount;
            info.amountOfWobblies = jobSettings.wobblyRescueCount;
        }
        else
        {
            // Each extra player adds base × multiplier to the count, rounded up; with fireCount 4,
            // a multiplier of 1 and 3 players, additionalPlayers is 2 and the fires become 4 + 4 ×
            // 2 = 12.
            int additionalPlayers = numPlayers - 1;
            info.amountOfFires = Mathf.CeilToInt(jobSettings.fireCount + (jobSettings.fireCount * (additionalPlayers * jobSettings.fireCount_perPlayerMultiplier)));
            info.amountOfWobblies = Mathf.CeilToInt(jobSettings.wobblyRescueCount + (jobSettings.wobblyRescueCount * (additionalPlayers * jobSettings.wobblyRescueCount_perPlayerMultiplier)));
        }

        info.playerCount = numPlayers;

        // On failure, the job fails one frame later and nothing else is wired.
        bool success = generator.ServerGenerate(info);
        if (!success)
        {
            yield return null;
            ServerJobFailed("Generation failed to generate a ship");
            yield break;
        }

        // The first spawned room is treated as the start room: it hosts docking, the rescue points
        // and the undocking system.
        List<ISpaceRescueDungeonRoom> spawnedRooms = generator.GetSpawnedRooms();
        if (spawnedRooms.Count > 0)
        {
            foreach (var room in spawnedRooms)
            {
                if (room is SpaceRescueDungeonRoom spaceRescueRoom)
                {
                    // Undock buttons and airlock screens are collected from every room, whether or
                    // not docking later starts.
                    SpaceRescueDungeonRoomUndockButton[] undockButtonsInRoom = spaceRescueRoom.GetComponentsInChildren<SpaceRescueDungeonRoomUndockButton>();
                    undockButtons.AddRange(undockButtonsInRoom);

                    SpaceRescueDungeonAirLockScreen[] airLocks = spaceRescueRoom.GetComponentsInChildren<SpaceRescueDungeonAirLockScreen>();
                    airLockScreens.AddRange(airLocks);
                }
            }

            // Docking waits until players have been teleported, which clears
            // introCutsceneCoroutine, so the cutscene does not begin before everyone is aboard.
            yield return new WaitUntil(() => introCutsceneCoroutine == null);

            if (spawnedRooms[0] is SpaceRescueDungeonRoom startRoom)
            {
                dockingCutscene = startRoom.GetComponent<SpaceRescueDungeonRoomStartDocking>();
                if (dockingCutscene)
                {
                    dockingCutscene.ServerStartDockingCutscene(this, generator, OnDockingComplete);
                }

                // Rescue points are searched only in the start room's hierarchy.
                SpaceRescueWobblyRescuePoint[] wobblyRescuePoints = startRoom.GetComponentsInChildren<SpaceRescueWobblyRescuePoint>();
                foreach (var rescuePoint in wobblyRescuePoints)
                {
                    rescuePoint.isAllowedToDeliver.AddCallback(IsAllowedToDeliverWobbly);
                    rescuePoint.onRescuedWobbly += OnRescuedWobbly;
                }

                // Each rescue point takes one wobbly, so there must be a point for every wobbly asked for.
                if (wobblyRescuePoints.Length < info.amountOfWobblies)
                {
                    // Subscriptions above are already in place when the job fails here, one frame
                    // later.
                    yield return null;
                    ServerJobFailed("There is not enough rescue points");
                    yield break;
                }
            }
        }

        // Power rooms are searched across the whole generator hierarchy; their count becomes the
        // power target, so a ship with none meets the power objective immediately.
        powerRooms = generator.GetComponentsInChildren<SpaceRescueDungeonRoomPower>();
        foreach (var power in powerRooms)
        {
            power.onPoweredOn += OnPoweredOn;
        }

        jobInformation.returnPowerToShipOutOf = (byte)powerRooms.Length;

        // Undock buttons are wired last; pressing one before Escape only re-runs the state check,
        // which ignores it.
        foreach (var undockButton in undockButtons)
        {
            undockButton.onUndockButtonPressed += OnUndockButtonPressed;
        }
    }

    private void OnPoweredOn(SpaceRescueDungeonRoomPower power)
    {
        // Recounts every powered room instead of incrementing, so repeated events from the same
        // room never overcount.
        byte totalRestored = 0;
        if (powerRooms != null)
        {
            foreach (var room in powerRooms)
            {
                if (room.IsPoweredOn())
                {
                    totalRestored++;
                }
            }
        }

        jobInformation.returnPowerToShip = totalRestored;

        // The state check runs before sending here, so a move to Escape caused by the last power
        // room is included in the information sent next.
        ServerMissionStateCheck();
        ServerSendJobInformation();
    }

    private void OnUndockButtonPressed(SpaceRescueDungeonRoomUndockButton undockButton)
    {
        ServerMissionStateCheck();
    }

    private void ServerSetAlarmOn(bool bOn)
    {
        // Skips the RPC when the last received value already matches.
        if (bAlarmActive == bOn)
        {
            return;
        }

        if (networkObject == null || !networkObject.IsServer())
        {
            return;
        }

        // Sent to all receivers so every peer, including the server, runs ClientSetAlarmActive and
        // updates bAlarmActive.
        networkObject.SendRPC(RPC_CLIENT_SET_ALARM_ACTIVE, RPCRecievers.All, bOn);
    }

    private void ServerSetUndockingAlarmOn(bool bOn)
    {
        if (bUndockAlarmActive == bOn)
        {
            return;
        }

        if (networkObject == null || !networkObject.IsServer())
        {
            return;
        }

        networkObject.SendRPC(RPC_CLIENT_SET_UNDOCK_ACTIVE, RPCRecievers.All, bOn);
    }

    private void OnDockingComplete()
    {
        // The wobbly target is read from the generator when docking finishes, not from the
        // requested amount.
        jobInformation.wobbliesCountOutOf = (byte)generator.GetWobblies().Count;
        jobInformation.jobState = SpaceRescueJobState.FireAndRescue;
        if (missionTimer)
        {
            // Starts the mission timer for the FireAndRescue phase.
            missionTimer.ServerSetRunning(true, true);
        }

        ServerSetAlarmOn(true);
        ServerSendJobInformation();

        // Stamps the time that enables rewards in ServerJobFinished.
        timeSinceGenerated = Time.time;
    }

    private void OnRescuedWobbly(SpaceRescueWobblyRescuePoint rescuePoint, DynamicObject dynamicObject)
    {
        if (!networkObject.IsServer())
        {
            return;
        }

        IterateControllersOnJob(x =>
        {
            networkObject.SendRPC(RPC_CLIENT_WOBBLY_RESCUED, x.networkObject.GetOwner());
        });

        // The count rises before the delivered object vanishes, so the information sent below
        // already includes it.
        jobInformation.wobbliesCount++;
        VanishComponent.VanishAndDestroy(dynamicObject.gameObject);

        ServerSendJobInformation();
        ServerMissionStateCheck();
    }

    /// <summary>
    /// Advances the job on the server; it is re-run after every flame, power, rescue and undock
    /// button event, and once recursively when undocking is triggered.
    /// </summary>
    private void ServerMissionStateCheck()
    {
        switch (jobInformation.jobState)
        {
            case SpaceRescueJobState.FireAndRescue:
                // Each condition uses >=, so a target of zero counts as met from the start.
                bool fireCondition = jobInformation.flamesCount >= jobInformation.flamesCountOutOf;
                bool wobblyCondition = jobInformation.wobbliesCount >= jobInformation.wobbliesCountOutOf;
                bool returnPowerCondition = jobInformation.returnPowerToShip >= jobInformation.returnPowerToShipOutOf;
                if (fireCondition && wobblyCondition && returnPowerCondition)
                {
                    jobInformation.jobState = SpaceRescueJobState.Escape;
                    ServerSetAlarmOn(false);

                    // Undock buttons activate only once fires, wobblies and power are all
                    // complete.
                    foreach (var undockButton in undockButtons)
                    {
                        if (undockButton)
                        {
                            undockButton.ServerActivateUndockButton();
                        }
                    }
                }

                // Airlock screens are told about each completed objective on every check, even if
                // they were told before.
                foreach (var airLock in airLockScreens)
                {
                    if (airLock)
                    {
                        if (fireCondition)
                        {
                            airLock.ServerCompletedFires();
                        }

                        if (wobblyCondition)
                        {
                            airLock.ServerCompletedWobblies();
                        }

                        if (returnPowerCondition)
                        {
                            airLock.ServerCompletedPower();
                        }
                    }
                }
                break;
            case SpaceRescueJobState.Escape:
                // Reached on the check after all buttons are pressed, including the recursive call
                // below, which starts the undocking system in the start room.
                if (jobInformation.bTriggeredUndocking)
                {
                    List<ISpaceRescueDungeonRoom> spawnedRooms = generator.GetSpawnedRooms();
                    if (spawnedRooms.Count > 0)
                    {
                        if (spawnedRooms[0] is SpaceRescueDungeonRoom startRoom)
                        {
                            undockingEscape = startRoom.GetComponent<SpaceRescueDungeonRoomStartUndocking>();
                            if (undockingEscape)
                            {
                                undockingEscape.ServerStartUndockingSystem(this, OnEscapeCompleted);
                                ServerSetUndockingAlarmOn(true);
                            }
                        }
                    }
                }
                else
                {
                    // All buttons must report pressed; an empty button list counts as all pressed.
                    bool bAllButtonsPressed = true;
                    foreach (var undockButton in undockButtons)
                    {
                        if (!undockButton.HasPressedUndockButton())
                        {
                            bAllButtonsPressed = false;
                        }
                    }

                    if (bAllButtonsPressed)
                    {
                        // Every room light switches to the docking warning once the last button is
                        // pressed.
                        foreach (var light in generator.GetComponentsInChildren<SpaceRescueDungeonRoomLight>())
                        {
                            light.ServerSetDockingWarning(true);
                        }

                        // Set before the recursive call so that call takes the undocking branch
                        // instead of re-checking buttons.
                        jobInformation.bTriggeredUndocking = true;

                        if (missionTimer)
                        {
                            // The timer restarts at escapeSeconds for the escape.
                            missionTimer.SetTimerInSeconds((ulong)escapeSeconds);
                            missionTimer.ServerSetRunning(true, true);
                        }

                        ServerSendJobInformation();
                        // Re-enters the Escape case, now with undocking triggered, which starts
                        // the undocking system and its alarm.
                        ServerMissionStateCheck();
                    }
                }
                break;
        }
    }

    private void OnEscapeCompleted()
    {
        // Stops the undocking alarm on all peers before completing the job.
        ServerSetUndockingAlarmOn(false);
        ServerJobCompleted();
    }

    private bool IsAllowedToDeliverWobbly(DynamicObject dynamicObject)
    {
        // Only wobblies generated for this ship are accepted at a rescue point.
        return generator.GetWobblies().Contains(dynamicObject);
    }

    private IEnumerator IntroCutscene()
    {
        // With a cutscene, it runs one frame later and calls OnReadyToTeleport itself; without
        // one, teleport follows a 0.2 second delay.
        if (introCutscene)
        {
            yield return null;
            yield return introCutscene.SimulateCutscene(OnReadyToTeleport);
        }
        else
        {
            yield return new WaitForSeconds(0.2f);
            OnReadyToTeleport();
        }

        // Cleared here on every peer; the server may already have cleared it in OnReadyToTeleport.
        introCutsceneCoroutine = null;

        // Refreshes each local player's objective so it is shown now that the intro has ended.
        List<PlayerController> localControllers = GetLocalControllersOnJob();
        foreach (var controller in localControllers)
        {
            OnClientJobInformation(controller);
        }
    }

    protected override void OnClientJobInformation(PlayerController playerController)
    {
        base.OnClientJobInformation(playerController);

        if (objective)
        {
            // The third argument is true only once the intro has finished.
            switch (jobInformation.jobState)
            {
                case SpaceRescueJobState.Docking:
                    objective.SetJobObjective(objectiveText_Docking.GetLocalizedString(), playerController, introCutsceneCoroutine == null);
                    break;
                case SpaceRescueJobState.FireAndRescue:
                    // Format arguments go in pairs of done and total: flames, wobblies, then
                    // power, for example 2, 5, 1, 3, 0, 2.
                    objective.SetJobObjective(objectiveText_FireAndRescue.GetLocalizedString(jobInformation.flamesCount, jobInformation.flamesCountOutOf, jobInformation.wobbliesCount, jobInformation.wobbliesCountOutOf, jobInformation.returnPowerToShip, jobInformation.returnPowerToShipOutOf), playerController, introCutsceneCoroutine == null);
                    break;
                case SpaceRescueJobState.Escape:
                    if (jobInformation.bTriggeredUndocking)
                    {
                        objective.SetJobObjective(objectiveText_Undocking_ReturnToShip.GetLocalizedString(), playerController, introCutsceneCoroutine == null);

                        // The outro music parameter is 1 only after undocking is triggered, 0
                        // while buttons are still being pressed.
                        UnitySingleton<MusicManager>.Instance.SetParameterByName("SpaceRescue_OutroTrigger", 1);
                    }
                    else
                    {
                        UnitySingleton<MusicManager>.Instance.SetParameterByName("SpaceRescue_OutroTrigger", 0);

                        objective.SetJobObjective(objectiveText_Undocking_Button.GetLocalizedString(), playerController, introCutsceneCoroutine == null);
                    }
                    break;
            }
        }
    }

    private void OnReadyToTeleport()
    {
        // Only the server moves players; clients return without clearing the coroutine handle
        // here.
        if (!networkObject.IsServer())
        {
            return;
        }

        List<PlayerController> onJob = GetControllersOnJob();
        if (generator)
        {
            generator.ServerTeleportPlayers(onJob);
        }

        // Clearing the handle at teleport time ends Generate's wait at that moment, before the
        // intro coroutine itself finishes.
        introCutsceneCoroutine = null;
    }

    public override void StartJob(JobDispensorBehaviour jobDispensor, List<PlayerController> controllers)
    {
        base.StartJob(jobDispensor, controllers);

        startingPlayerCount = controllers.Count;

        // Each job run starts in the Docking state.
        jobInformation.jobState = SpaceRescueJobState.Docking;
    }

    public override void ServerJobStarted(PlayerController playerController)
    {
        base.ServerJobStarted(playerController);

        if (playerController)
        {
            PlayerCharacter pc = playerController.GetPlayerCharacter();
            if (pc)
            {
                // The player's pose is saved before the job moves them, so it can be restored on
                // leaving.
                SpaceRescuePreviousData previousData = new SpaceRescuePreviousData();
                previousData.position = pc.GetPlayerPosition();
                previousData.rotation = pc.GetPlayerRotation();

                previousCharacterData[playerController] = previousData;
            }

            // Unsubscribed in ServerJobFinished.
            playerController.onPlayerSpawned += OnPlayerSpawned;
        }
    }

    protected override void ServerJobFinished(PlayerController playerController)
    {
        base.ServerJobFinished(playerController);

        if (playerController)
        {
            // Restoring clothes means asking the controller to reload its saved data.
            SetupDefaultClothes(playerController, playerController.GetPlayerCharacter());

            playerController.onPlayerSpawned -= OnPlayerSpawned;
        }

        // award players based on the completed objectives
        if (timeSinceGenerated > 0.0f && Time.time - timeSinceGenerated > 1.0f)
        {
            // Rewards are paid only if docking completed more than one second earlier; docking at
            // 100.0 and leaving at 100.5 pays nothing. Each objective met adds its amount.
            int money = 0;

            bool bCompletedObjectives = true;
            if (jobInformation.flamesCount >= jobInformation.flamesCountOutOf)
            {
                money += jobSettings.moneyForFires;
            }
            else
            {
                bCompletedObjectives = false;
            }

            if (jobInformation.returnPowerToShip >= jobInformation.returnPowerToShipOutOf)
            {
                money += jobSettings.moneyForPowerRestore;
            }
            else
            {
                bCompletedObjectives = false;
            }

            if (jobInformation.wobbliesCount >= jobInformation.wobbliesCountOutOf)
            {
                money += jobSettings.moneyForWobblyRescue;
            }
            else
            {
                bCompletedObjectives = false;
            }

            // The exit bonus needs all three objectives complete and the player inside the escape
            // area.
            if (bCompletedObjectives && undockingEscape && undockingEscape.IsPlayerInEscapeArea(playerController))
            {
                money += jobSettings.moneyExitBonus;
            }

            // reward after 0.5 second
            NetworkCoroutine.Instance.StartCoroutine(DelayReward());

            // The money total is captured by this local coroutine, which runs on
            // NetworkCoroutine.Instance and pays only if the controller still exists after the
            // delay.
            IEnumerator DelayReward()
            {
                yield return new WaitForSeconds(.5f);
                if (playerController)
                {
                    UnitySingleton<RewardManager>.Instance.ServerReward(playerController, RewardType.Money, money);
                }
            }
        }

        // Players with a saved pose are respawned and placed back at it; the entry is removed
        // either way.
        if (previousCharacterData.TryGetValue(playerController, out var data))
        {
            BaseGamemode gamemode = UnitySingleton<GameInstance>.Instance.GetGamemode();
            if (gamemode)
            {
                gamemode.RespawnPlayerCharacter(playerController, -1
                    , x =>
                    {
                        if (x)
                        {
                            x.SetPlayerPositionAndRotation(data.position, data.rotation, true);
                        }
                    }
                    );
            }

            previousCharacterData.Remove(playerController);
        }

        // The docking cutscene is informed of every player who leaves.
        if (dockingCutscene)
        {
            dockingCutscene.ServerPlayerLeftJob(this, playerController);
        }
    }

    protected override void OnClientJobStarted(PlayerController playerController, ulong jobStartedTimeStep)
    {
        base.OnClientJobStarted(playerController, jobStartedTimeStep);

        // The intro is shown only to players who join while it is still running.
        if (introCutscene && introCutsceneCoroutine != null)
        {
            introCutscene.Show(playerController);
        }
    }

    protected override void OnClientJobFinished(PlayerController playerController)
    {
        base.OnClientJobFinished(playerController);

        if (introCutscene && introCutsceneCoroutine != null)
        {
            introCutscene.Hide(playerController);
        }

        // Once no local player remains on the job, this peer stops both alarm loops.
        if (localControllersOnJob.Count == 0)
        {
            if (shipAlarmInstance.isValid())
            {
                shipAlarmInstance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
                WobblySoundRoomManager.ReleaseInstance(soundRoom_For2DSounds, shipAlarmInstance);
                shipAlarmInstance.clearHandle();
            }

            if (undockSoundInstance.isValid())
            {
                undockSoundInstance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
                WobblySoundRoomManager.ReleaseInstance(soundRoom_For2DSounds, undockSoundInstance);
                undockSoundInstance.clearHandle();
            }
        }
    }

    private void OnPlayerSpawned(PlayerController playerController, PlayerCharacter playerCharacter)
    {
        if (!playerCharacter)
        {
            return;
        }

        // Add returns false for a controller already seen, so a second spawn fails the job for
        // that player.
        if (controllersAlreadySpawned.Add(playerController))
        {
            // equip the player after a short delay so the player can load into the scene
            StartCoroutine(DelaySetClothes());

            IEnumerator DelaySetClothes()
            {
                yield return new WaitForSeconds(0.2f);
                // The tint index is the player's position in controllersOnJob, read after the
                // delay.
                SetupClothes(playerController, playerCharacter, controllersOnJob.IndexOf(playerController));
            }
        }
        else
        {
            ServerJobFailed(playerController, "Player respawned");
        }
    }

    private void SetupClothes(PlayerController playerController, PlayerCharacter playerCharacter, int tintIndex)
    {
        if (!playerCharacter)
        {
            return;
        }

        // The player may have left during the spawn delay; their clothes are then left untouched.
        if (!controllersOnJob.Contains(playerController))
        {
            return;
        }

        CharacterCustomize characterCustomize = playerCharacter.GetPlayerCharacterCustomize();
        // The top piece and the bottom piece are applied only when the character has a customizer.
        if (characterCustomize && rescueTopPrefab != null && rescueTopPrefab.RuntimeKeyIsValid())
        {
            if (rescueTopPrefab != null && rescueTopPrefab.RuntimeKeyIsValid())
            {
                ClothingAssetReference clothingItem = UnitySingleton<ClothingManager>.Instance.GetClothingReference(rescueTopPrefab);
                if (clothingItem != null)
                {
                    ClothingPieceData data = new ClothingPieceData();
                    data.clothingPrefabGUID = clothingItem.clothingGuid;
                    if (playerTintColors != null && playerTintColors.Length > 0)
                    {
                        // With three colours, index 4 picks colour 4 % 3 = 1, so the fifth player
                        // shares the second player's colour.
                        data.clothingPrimaryColor = playerTintColors[tintIndex % playerTintColors.Length];
                    }

                    characterCustomize.SetClothingPiece(rescueTopPrefab, ClothingSelectionType.Torso, null, data);
                }
            }

            if (rescueBottomPrefab != null && rescueBottomPrefab.RuntimeKeyIsValid())
            {
                ClothingAssetReference clothingItem = UnitySingleton<ClothingManager>.Instance.GetClothingReference(rescueBottomPrefab);
                if (clothingItem != null)
                {
                    ClothingPieceData data = new ClothingPieceData();
                    data.clothingPrefabGUID = clothingItem.clothingGuid;
                    if (playerTintColors != null && playerTintColors.Length > 0)
                    {
                        data.clothingPrimaryColor = playerTintColors[tintIndex % playerTintColors.Length];
                    }

                    characterCustomize.SetClothingPiece(rescueBottomPrefab, ClothingSelectionType.Legs, null, data);
                }
            }
        }
    }

    private void SetupDefaultClothes(PlayerController playerController, PlayerCharacter playerCharacter)
    {
        if (!playerCharacter)
        {
            return;
        }

        if (playerController)
        {
            // Nothing is reloaded when the character is already gone.
            playerController.ServerRequestLoadSave();
        }
    }

    private void ClientSetUndockActive(HawkNetReader reader, HawkRPCInfo info)
    {
        // Every peer records the flag, but the sound starts only where local players are on the
        // job and no instance is already playing.
        bUndockAlarmActive = reader.ReadBoolean();
        if (bUndockAlarmActive)
        {
             if (localControllersOnJob.Count > 0 && !undockSoundInstance.isValid() && !string.IsNullOrEmpty(undockSound2d))
            {
                undockSoundInstance = WobblySoundRoomManager.CreateInstance(soundRoom_For2DSounds, undockSound2d, 1);
                undockSoundInstance.start();
            }
        }
        else
        {
            if (undockSoundInstance.isValid())
            {
                undockSoundInstance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
                WobblySoundRoomManager.ReleaseInstance(soundRoom_For2DSounds, undockSoundInstance);
                undockSoundInstance.clearHandle();
            }
        }
    }

    /// <summary>
    /// Filled once, on the first alarm RPC, including inactive children; components added to the
    /// generator later are not picked up.
    /// </summary>
    private List<SpaceRescueDungeonRoomAlarmCallback> alarmCallbacks;
    private void ClientSetAlarmActive(HawkNetReader reader, HawkRPCInfo info)
    {
        bAlarmActive = reader.ReadBoolean();

        // cache component at first callback
        if (alarmCallbacks == null)
        {
            alarmCallbacks = new List<SpaceRescueDungeonRoomAlarmCallback>();
            if (generator)
            {
                generator.GetComponentsInChildren(true, alarmCallbacks);
            }
        }

        if (bAlarmActive)
        {
            if (localControllersOnJob.Count > 0 && !shipAlarmInstance.isValid() && !string.IsNullOrEmpty(shipAlarm2d))
            {
                shipAlarmInstance = WobblySoundRoomManager.CreateInstance(soundRoom_For2DSounds, shipAlarm2d, 1);
                shipAlarmInstance.start();
            }

            // Every cached callback is told the alarm is on; destroyed ones are skipped.
            foreach (var callback in alarmCallbacks)
            {
                if (callback)
                {
                    callback.AlarmOn();
                }
            }
        }
        else
        {
            if (shipAlarmInstance.isValid())
            {
                shipAlarmInstance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
                WobblySoundRoomManager.ReleaseInstance(soundRoom_For2DSounds, shipAlarmInstance);
                shipAlarmInstance.clearHandle();
            }

            foreach (var callback in alarmCallbacks)
            {
                if (callback)
                {
                    callback.AlarmOff();
                }
            }
        }
    }

    private void ClientRescuedWobbly(HawkNetReader reader, HawkRPCInfo info)
    {
        if (!string.IsNullOrEmpty(wobblyRescuedOneshot))
        {
            // Plays only on peers that received the RPC, which goes to the owners of job players.
            RuntimeManager.PlayOneShot(wobblyRescuedOneshot);
        }
    }

    private void ClientFireTakenOut(HawkNetReader reader, HawkRPCInfo info)
    {
        if (!string.IsNullOrEmpty(fireTakenoutOneshot))
        {
            RuntimeManager.PlayOneShot(fireTakenoutOneshot);
        }
    }

    public override void ApplyRichPresence()
    {
        // Shows this job's status key in rich presence.
        UnitySingleton<RichPresenceManager>.Instance.SetStatus_Display(Key_Status_SpaceRescueJob);
    }

    public override IHawkMessage GetJobInformationMessage()
    {
        // Returns the live instance, so each send carries the current counters and state.
        return jobInformation;
    }
}
