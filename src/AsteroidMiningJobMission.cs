/*
 * Runs a networked asteroid mining job. On the server it finds the elevator, the ore processors
 * and the mining area by GUID, carries players down in the elevator at start and back up on
 * teardown. Each processed ore adds its worth to one shared money total in jobInformation. That
 * total is broadcast as job information and also sent by RPC to each player's mining UI. When a
 * player finishes, the total is split by the number of players who started and paid out as a
 * reward.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using FMODUnity;
using HawkNetworking;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Localization;
using UnityEngine.ResourceManagement.AsyncOperations;

internal class AsteroidMiningJobMission : JobMission
{
    /// <summary>
    /// Scene name loaded on the server in NetworkStart and unloaded in OnDestroy.
    /// </summary>
    [SerializeField] private string specialScene;

    /// <summary>
    /// These strings are parsed in Awake and OnDestroy; a value that does not parse as a GUID means
    /// that object is never bound or unbound.
    /// </summary>
    [SerializeField] private string miningElevatorGuidStr = "7c00bd89-8e80-492e-b6ff-e5e61f09ae66";
    /// <summary>
    /// Ore processors are the only source of money, so if this does not parse, jobInformation.money
    /// stays at zero and the timer callback reports failure.
    /// </summary>
    [SerializeField] private string miningProcessorsGuidStr;
    [SerializeField] private string miningAreaGuidStr = "e933fa1d-4015-4953-882a-8ba143ff02af";

    private const string Key_Status_AsteroidMiningJob = "#Status_Space_AsteroidMiningJob";
    
    [SerializeField] private LocalizedString objectiveText;

    private JobMissionTimer missionTimer;

    [SerializeField] private SpacePlayerCharacterSpawnPoint[] exitSpawnPoints;

    private AsteroidMiningElevator miningElevator;
    /// <summary>
    /// Cached lock state, so an elevator that registers after the lock was changed still gets the
    /// current state in OnMiningElevatorAssigned.
    /// </summary>
    private bool bMiningElevatorLocked = true;

    /// <summary>
    /// Holds the running money total: it is sent to clients, tested by the timer callback and split
    /// for rewards.
    /// </summary>
    private AsteroidMiningJobInformation jobInformation = new AsteroidMiningJobInformation();

    /// <summary>
    /// Divisor for the per-player reward in ServerJobFinished, taken from the controller count
    /// passed to StartJob.
    /// </summary>
    private int startPlayerCount = 0;

    [SerializeField] private AssetReference miningJobUIPrefab;
    
    private WobblyPlayerCharacterTrigger miningArea;
    
    private List<AsteroidMiningOreProcessor> oreProcessors = new List<AsteroidMiningOreProcessor>();
    
    /// <summary>
    /// Keyed by controller; a null value marks a UI load still in flight, so repeated job-start
    /// calls do not instantiate twice.
    /// </summary>
    private Dictionary<PlayerController, UIAsteroidMining_JobComponent> uiInstances = new Dictionary<PlayerController, UIAsteroidMining_JobComponent>();

    /// <summary>
    /// Non-null once teardown has begun, which makes repeated DestoryJob calls do nothing.
    /// </summary>
    private Coroutine destroyJobCoroutine;
    
    protected override void Awake()
    {
        base.Awake();
        // The timer is optional; when present, its finish callback decides success through
        // OnTimerFinishedShouldJobSuccess.
        missionTimer = GetComponent<JobMissionTimer>();
        if (missionTimer)
        {
            missionTimer.onTimerFinishedShouldJobSuccess += OnTimerFinishedShouldJobSuccess;
        }

        // For each GUID, take whatever is already registered and also subscribe, so objects that
        // register after this Awake are still bound.
        if (Guid.TryParse(miningElevatorGuidStr, out var guid))
        {
            var component = UnitySingleton<GUIDComponentManager>.Instance.GetFirstGUIDComponent(guid);
            if (component)
            {
                OnMiningElevatorAssigned(component);
            }
            UnitySingleton<GUIDComponentManager>.Instance.AddAssignedCallback(guid,OnMiningElevatorAssigned);
        }
        
        // Processors can be many, so every registered one is hooked, and the unassigned callback
        // keeps oreProcessors and the event subscriptions in step.
        if (Guid.TryParse(miningProcessorsGuidStr, out guid))
        {
            var components = UnitySingleton<GUIDComponentManager>.Instance.GetGUIDComponents(guid);
            if (components != null)
            {
                foreach (var guidComponent in components)
                {
                    OnMineProcessorAssigned(guidComponent);
                }
            }
            UnitySingleton<GUIDComponentManager>.Instance.AddAssignedCallback(guid,OnMineProcessorAssigned);
            UnitySingleton<GUIDComponentManager>.Instance.AddUnassignedCallback(guid,OnMineProcessorUnassigned);
        }
        
        if (Guid.TryParse(miningAreaGuidStr, out guid))
        {
            var component = UnitySingleton<GUIDComponentManager>.Instance.GetFirstGUIDComponent(guid);
            if (component)
            {
                OnMiningAreaAssigned(component);
            }
            UnitySingleton<GUIDComponentManager>.Instance.AddAssignedCallback(guid,OnMiningAreaAssigned);
        }
    }

    /// <summary>
    /// The field becomes null if the object lacks the trigger; teardown checks it before use.
    /// </summary>
    private void OnMiningAreaAssigned(GUIDComponent component)
    {
        this.miningArea = component.GetComponent<WobblyPlayerCharacterTrigger>();
    }
    
    private void OnMineProcessorAssigned(GUIDComponent component)
    {
        var processor = component.GetComponent<AsteroidMiningOreProcessor>();
        if (processor)
        {
            processor.onOreProcessed += OnOreProcessed;
            this.oreProcessors.Add(processor);
        }
    }

    private void OnMineProcessorUnassigned(GUIDComponent component)
    {
        var processor = component.GetComponent<AsteroidMiningOreProcessor>();
        if (processor)
        {
            processor.onOreProcessed -= OnOreProcessed;
            this.oreProcessors.Remove(processor);
        }
    }

    /// <summary>
    /// Set by RegisterRPCs and used as the id for ore-processed messages to clients.
    /// </summary>
    private byte RPC_CLIENT_ON_ORE_PROCESSED;
    
    /// <summary>
    /// Runs only on the server. It adds the ore's worth to the total and builds a payload holding
    /// that worth, the ore prefab's asset id and the new total. It then sends the payload to the
    /// owner of each controller on the job, followed by the full job information. For example, with
    /// a total of 300 and an ore worth 50, money becomes 350 and each payload carries total 350.
    /// </summary>
    private void OnOreProcessed(AsteroidMiningOre ore)
    {
        if (!ore || this.networkObject == null || !this.networkObject.IsServer())
        {
            return;
        }
        
        this.jobInformation.money += (uint)ore.GetWorthMoney();

        var successOre = new AsteroidJobDataSuccessOre();
        successOre.money = ore.GetWorthMoney();
        successOre.oreDynamicObjectPrefabGuid = ore.networkObject.GetNetworkBehaviour().GetAssetId();
        successOre.total = (int)this.jobInformation.money;
        
        // The money is counted even when this check fails; only the per-player RPC is skipped.
        if (ore.GetComponent<HawkNetworkBehaviour>())
        {
            this.IterateControllersOnJob(delegate(PlayerController x)
            {
                // The controller's network id is written first so the receiver can look up which
                // player's UI gets the payload.
                this.networkObject.SendRPC(RPC_CLIENT_ON_ORE_PROCESSED, x.networkObject.GetOwner(),(uint)x.networkObject.GetNetworkID(),successOre.SerializeNonAlloc());
            });
        }
        
        this.ServerSendJobInformation();
    }
    
    

    /// <summary>
    /// Turns the elevator's death area off while the job uses it, and applies the cached button
    /// lock.
    /// </summary>
    void OnMiningElevatorAssigned(GUIDComponent component)
    {
        miningElevator = component.GetComponent<AsteroidMiningElevator>();
        if (miningElevator)
        {
            miningElevator.ServerSetDeathAreaActive(false);
            miningElevator.ServerSetButtonLocked(bMiningElevatorLocked);
        }
    }

    private void SetMiningElevatorLocked(bool bLocked)
    {
        bMiningElevatorLocked = bLocked;
        if (miningElevator)
        {
            miningElevator.ServerSetButtonLocked(bMiningElevatorLocked);
        }
    }
    
    protected override void OnClientJobInformation(PlayerController playerController)
    {
        base.OnClientJobInformation(playerController);
    }

    protected override void OnEnable()
    {
        base.OnEnable();
    }

    protected override void OnDisable()
    {
        base.OnDisable();
    }
    
    /// <summary>
    /// Only the server loads the special scene.
    /// </summary>
    protected override void NetworkStart(HawkNetworkObject networkObject)
    {
        base.NetworkStart(networkObject);
        
        if (networkObject.IsServer())
        {
            var worldManager = UnitySingleton<WorldManager>.Instance;
            if (worldManager)
            {
                worldManager.LoadSpecialScene(specialScene);
            }
        }
    }

    protected override void RegisterRPCs(HawkNetworkObject networkObject)
    {
        base.RegisterRPCs(networkObject);
        RPC_CLIENT_ON_ORE_PROCESSED = networkObject.RegisterRPC(ClientOnOreProcessed);
    }

    /// <summary>
    /// Locks the elevator button, records how many players started, and leaves the elevator ride to
    /// DelayedStart.
    /// </summary>
    public override void StartJob(JobDispensorBehaviour jobDispensor, List<PlayerController> controllers)
    {
        base.StartJob(jobDispensor, controllers);
        
        this.SetMiningElevatorLocked(true);
         startPlayerCount = controllers.Count;
        StartCoroutine(DelayedStart(controllers));
    }

    /// <summary>
    /// With an elevator, players are placed inside and their input is frozen. After half a second
    /// the elevator descends, and on arrival OnMiningElevatorAtBottom unlocks the button, starts
    /// the timer and gives input back. With no elevator, the job fails at once.
    /// </summary>
    IEnumerator DelayedStart(List<PlayerController> controllers)
    {
        if (miningElevator)
        {
            // The loops and the arrival callback work on this copy, so they do not depend on what
            // the spawn call does with the passed list.
            List<PlayerController> CachedPlayers = new List<PlayerController>(controllers);
            miningElevator.ServerSpawnPlayersInElevatorAndLockDoors(controllers);
            foreach (var playerController in CachedPlayers)
            {
                if (playerController)
                {
                    var inputManager = playerController.GetPlayerControllerInputManager();
                    if (inputManager)
                    {
                        inputManager.DisableGameplayInput(this, true);
                    }
                }
            }
            
            yield return new WaitForSeconds(0.5f);
            miningElevator.ServerGoToBottom(() =>
            {
                OnMiningElevatorAtBottom();
                
                foreach (var playerController in CachedPlayers)
                {
                    if (playerController)
                    {
                        var inputManager = playerController.GetPlayerControllerInputManager();
                        if (inputManager)
                        {
                            inputManager.EnableGameplayInput(this);
                        }
                    }
                }
            });
        }
        else
        {
            ServerJobFailed("No elevator");
        }
    }

    /// <summary>
    /// Only the first call starts teardown; base.DestoryJob runs at the end of that coroutine.
    /// </summary>
    protected override void DestoryJob()
    {
        if (destroyJobCoroutine != null)
        {
            return;
        }

        destroyJobCoroutine = StartCoroutine(OnDestroyJobCoroutine());
    }

    /// <summary>
    /// Players still in the mining area are gathered, frozen and put in the elevator, and the
    /// elevator is sent up. Once it reaches the top, the death area comes back on, the button
    /// locks, and anyone still in the area is respawned at the exit points. The coroutine then
    /// waits for that callback or 10 seconds, restores input and calls the base teardown.
    /// </summary>
    IEnumerator OnDestroyJobCoroutine()
    {
        bool bFinished = false;
        var time = Time.time;
        List<PlayerController> controllers = new List<PlayerController>();
        if (miningElevator)
        {
            if (miningArea)
            {
                foreach (var player in miningArea.GetOverlappingPlayers())
                {
                    controllers.Add(player.GetPlayerController());
                }

                foreach (var controller in controllers)
                {
                    if (controller)
                    {
                        var inputManager = controller.GetPlayerControllerInputManager();
                        if (inputManager)
                        {
                            inputManager.DisableGameplayInput(this, true);
                        }
                    }
                }
                
                miningElevator.ServerSpawnPlayersInElevator(controllers);
            }

            miningElevator.ServerGoToTop(() => 
            {
                bFinished = true;
                
                if (miningElevator)
                {
                    miningElevator.ServerSetDeathAreaActive(true);
                    miningElevator.ServerSetButtonLocked(true);
                }

                if (miningArea)
                {
                    int index = 0;
                    var gamemode = UnitySingleton<GameInstance>.Instance.GetGamemode();
                    if (exitSpawnPoints != null && exitSpawnPoints.Length > 0 && gamemode)
                    {
                        var CachedPlayers = new List<PlayerCharacter>(miningArea.GetOverlappingPlayers());
                        foreach (var playerCharacter in CachedPlayers)
                        {
                            if (playerCharacter)
                            {
                                var controller = playerCharacter.GetPlayerController();
                                if (controller)
                                {
                                    // Spawn points are reused round-robin: with 3 points and 4
                                    // players, the indices used are 0, 1, 2, 0.
                                    gamemode.RespawnPlayerCharacter(controller, exitSpawnPoints[index % exitSpawnPoints.Length]);
                                    index++;
                                }
                            }
                        }
                    }
                    
                    
                }
            });
        }

        // Without an elevator, bFinished never becomes true, so teardown always waits the full 10
        // seconds; the timeout also ends the wait if the arrival callback never fires.
        yield return new WaitUntil(delegate
        {
            return bFinished || (Time.time - time) >= 10f;
        });
        
        foreach (var controller in controllers)
        {
            if (controller)
            {
                var inputManager = controller.GetPlayerControllerInputManager();
                if (inputManager)
                {
                    inputManager.EnableGameplayInput(this);
                }
            }
        }
        
        base.DestoryJob();
    }

    void OnMiningElevatorAtBottom()
    {
        SetMiningElevatorLocked(false);
        if (missionTimer)
        {
            missionTimer.ServerSetRunning(true, true);
        }
    }

    /// <summary>
    /// The server unloads the special scene, then every client UI instance is released. Callbacks
    /// are removed only while the GUID manager still exists, and processors are unhooked so they
    /// stop calling into this destroyed job.
    /// </summary>
    protected override void OnDestroy()
    {
        base.OnDestroy();

        if (this.networkObject != null && this.networkObject.IsServer())
        {
            var worldManager = UnitySingleton<WorldManager>.Instance;
            if (worldManager)
            {
                worldManager.UnloadSpecialScene(specialScene);
            }
        }

        foreach (var kvp in uiInstances)
        {
            if (kvp.Value)
            {
                kvp.Value.gameObject.DestroyRelease();
            }
        }
        this.uiInstances.Clear();
        
        if (UnitySingleton<GUIDComponentManager>.InstanceExists)
        {
            if (Guid.TryParse(miningElevatorGuidStr, out var guid))
            {
                UnitySingleton<GUIDComponentManager>.GetRawInstance().RemoveAssignedCallback(guid, OnMiningElevatorAssigned);
            }
            
            if (Guid.TryParse(miningProcessorsGuidStr, out guid))
            {
                var components = UnitySingleton<GUIDComponentManager>.GetRawInstance().GetGUIDComponents(guid);
                if (components != null)
                {
                    foreach (var guidComponent in components)
                    {
                        OnMineProcessorUnassigned(guidComponent);
                    }
                }
                UnitySingleton<GUIDComponentManager>.GetRawInstance().RemoveAssignedCallback(guid,OnMineProcessorAssigned);
                UnitySingleton<GUIDComponentManager>.GetRawInstance().RemoveUnassignedCallback(guid,OnMineProcessorUnassigned);
            }
            
            if (Guid.TryParse(miningAreaGuidStr, out guid))
            {
                UnitySingleton<GUIDComponentManager>.GetRawInstance().RemoveAssignedCallback(guid, OnMiningAreaAssigned);
            }
        }
    }

    /// <summary>
    /// Locks the elevator button when the job finishes, using the same path as StartJob.
    /// </summary>
    protected override void OnServerJobFinished()
    {
        base.OnServerJobFinished();
        this.SetMiningElevatorLocked(true);
    }

    public override void ServerJobStarted()
    {
        base.ServerJobStarted();
    }

    protected override void ServerJobFinished()
    {
        base.ServerJobFinished();
    }

    /// <summary>
    /// The reward runs on the NetworkCoroutine object after 0.5 seconds. The share is the total
    /// divided by the starting player count, with the remainder dropped: 1000 split among 3 players
    /// gives 333 each. The reward appears one unit above the player.
    /// </summary>
    protected override void ServerJobFinished(PlayerController playerController)
    {
        base.ServerJobFinished(playerController);

        if (NetworkCoroutine.InstanceExists)
        {
            NetworkCoroutine.GetRawInstance().StartCoroutine(ProcessCouroutine());
            IEnumerator ProcessCouroutine()
            {
                yield return new WaitForSeconds(0.5f);
                
                if (playerController)
                {
                    int money = (int)((long)(this.jobInformation.money) / this.startPlayerCount);
                    var playerTransform = playerController.GetPlayerTransform();
                    if (playerTransform)
                    {
                        UnitySingleton<RewardManager>.Instance.ServerReward(playerController, RewardType.Money,
                            money, playerTransform.position + Vector3.up);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Sets the objective text from the current total and, once per controller, asynchronously
    /// instantiates the mining UI under the job canvas's left transform.
    /// </summary>
    protected override void OnClientJobStarted(PlayerController playerController, ulong jobStartedTimeStep)
    {
        base.OnClientJobStarted(playerController, jobStartedTimeStep);
        
        if (objective)
        {
            string formattedStr = this.objectiveText.GetLocalizedString(this.jobInformation.money);
            objective.SetJobObjective(formattedStr, playerController);
        }

        if (miningJobUIPrefab != null && miningJobUIPrefab.RuntimeKeyIsValid() && !uiInstances.ContainsKey(playerController))
        {
            // Placeholder entry that blocks a second load until this one completes or the job
            // finishes for this player.
            uiInstances[playerController] = null;
            var playerControllerUI = playerController.GetPlayerControllerUI();
            if (playerControllerUI)
            {
                var ps = playerControllerUI.GetPlayerBasedUI().GetUIJobCanvas().GetUIJobComponentCanvas().GetLeftTransform();
                miningJobUIPrefab.InstantiateAsync(ps, false).Completed += (x) =>
                {
                    if (x.Status == AsyncOperationStatus.Succeeded)
                    {
                        // If the job finished for this player during the load, the entry is gone
                        // and the new instance is released instead of kept.
                        if (uiInstances.ContainsKey(playerController))
                        {
                            if (x.Result)
                            {
                                var comp = x.Result.GetComponent<UIAsteroidMining_JobComponent>();
                                if (comp)
                                {
                                    comp.ShowJobMiner(playerController, OnMinerUIAnimationFinished);
                                    uiInstances[playerController] = comp;
                                }
                                else
                                {
                                    Addressables.ReleaseInstance(x.Result.gameObject);
                                }
                            }
                        }
                        else
                        {
                            if (x.Result)
                            {
                                Addressables.ReleaseInstance(x.Result.gameObject);
                            }
                        }
                    }
                };
            }
        }
    }

    /// <summary>
    /// Called when the UI finishes showing an ore. It updates the objective with that ore's total,
    /// so the displayed figure follows the animation queue rather than the latest server total.
    /// </summary>
    private void OnMinerUIAnimationFinished(AsteroidJobDataSuccessOre mineJobDataSuccessOre, PlayerController playerController)
    {
        if (objective)
        {
            string formattedStr = this.objectiveText.GetLocalizedString(mineJobDataSuccessOre.total);
            objective.SetJobObjective(formattedStr, playerController);
        }
    }

    /// <summary>
    /// Releases this player's UI and drops the entry; removing it also tells a still-pending load
    /// to release its result.
    /// </summary>
    protected override void OnClientJobFinished(PlayerController playerController)
    {
        base.OnClientJobFinished(playerController);

        if (uiInstances.TryGetValue(playerController, out var ins))
        {
            if (ins)
            {
                ins.gameObject.DestroyRelease();
            }
            uiInstances.Remove(playerController);
        }
    }

    /// <summary>
    /// Reads the target controller's network id first. The ore payload is read only when that
    /// controller is local, and it is queued on the UI for display.
    /// </summary>
    void ClientOnOreProcessed(HawkNetReader reader, HawkRPCInfo info)
    {
        var networkId = reader.ReadUInt32();
        var controller = UnitySingleton<GameInstance>.Instance.GetPlayerControllerByNetworkID(networkId);
        if (controller && controller.IsLocal())
        {
            var mineJobDataSuccessOre = reader.ReadBytesAndSize().Deserialize<AsteroidJobDataSuccessOre>();
            if (uiInstances.TryGetValue(controller, out var ui))
            {
                if (ui)
                {
                    ui.EnqueueDisplay(mineJobDataSuccessOre);
                }
            }
        }
    }

    public override void ApplyRichPresence()
    {
        UnitySingleton<RichPresenceManager>.Instance.SetStatus_Display(Key_Status_AsteroidMiningJob);
    }
    
    /// <summary>
    /// When the timer runs out, the job counts as a success if any money was earned.
    /// </summary>
    private bool OnTimerFinishedShouldJobSuccess(PlayerController controller)
    {
        return jobInformation.money != 0;
    }

    public override IHawkMessage GetJobInformationMessage()
    {
        return this.jobInformation;
    }
}
