/*
 * Runs a diner job in which tables take and serve orders. Tables are found by GUID and kept in
 * three lists: every known table, tables in use, and free tables. StartJob fills and shuffles the
 * free list, switches on the robots and chef, and starts a coroutine that seeds a first batch of
 * tables; after that, ServerUpdate adds tables by a timer and a per-player cap. Table events move
 * tables between the lists, count served and failed plates, play local sounds and send the job
 * information, and too many timeouts fail the job. At the end it clears everything and pays money
 * per plate, and on clients it keeps one Addressables-loaded UI per player.
 */
using UnityEngine;
using UnityEngine.Localization;
using HawkNetworking;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.AddressableAssets;
using System;
using FMODUnity;

class SpaceDinerJobMission : JobMission
{
    #region Editor variables

    /// <summary>
    /// Orders are picked by byte index through GetOrder and GetRandomPotentialOrderIndex, so only
    /// the first 256 entries can be reached.
    /// </summary>
    [SerializeField]
    private SpaceDinerJobOrderData[] potentialOrders;

    /// <summary>
    /// The cap on tables in use is players on the job times this value; for example, 3 players
    /// times 2 gives 6.
    /// </summary>
    [SerializeField] 
    private int tablesPerPerson = 2;

    /// <summary>
    /// The base spawn interval; StartJob lowers it by reduceSpawnRatePerPerson for each player
    /// after the first.
    /// </summary>
    [SerializeField] 
    private float spawnTableRateSecond = 20.0f;

    [SerializeField] 
    private float reduceSpawnRatePerPerson = 2.0f;

    /// <summary>
    /// Indexed by starting player count minus one and clamped to the last entry; with { 2, 3 } and
    /// 4 players, entry 3 is used.
    /// </summary>
    [SerializeField] 
    private int[] minStartTablesPlayers = new int[] { 2 };

    /// <summary>
    /// Parsed as a single Guid, and every component registered under it is a candidate table; if
    /// parsing fails, no tables are tracked.
    /// </summary>
    [SerializeField] 
    private string dinerTableGuidsStr;

    [SerializeField]
    private string foodRobotGUIDStr;

    [SerializeField]
    private string drinkRobotGuidStr;

    [SerializeField]
    private string chefGuidStr = "e7069b32-592a-4799-b7a8-4d7165206562";

    [SerializeField]
    private LocalizedString objectiveText;

    [SerializeField]
    private AssetReference spaceDinerUI;

    [SerializeField] 
    [EventRef]
    private string completeTableSound = "event:/UI/UI_Space_SpaceDinerJob_CompleteTable";

    [SerializeField] 
    [EventRef]
    private string newTableSound = "event:/UI/UI_Space_SpaceDinerJob_NewOrder";

    [SerializeField] 
    [EventRef]
    private string orderFailedSound = "event:/UI/UI_Space_SpaceDinerJob_OrderFailed";

    [SerializeField] 
    [EventRef]
    private string orderLateSound = "event:/UI/UI_Space_SpaceDinerJob_OrderLate";

    /// <summary>
    /// Lowered once per timed-out order; when it reaches zero the job fails.
    /// </summary>
    [SerializeField]
    private int failedOrdersTillJobFailed = 3;

    /// <summary>
    /// Money per served plate, indexed by starting player count in the same way as
    /// minStartTablesPlayers.
    /// </summary>
    [SerializeField] 
    private int[] moneyPerPlatePlayers = new int[] { 5 };
    #endregion

    #region Private variables
    /// <summary>
    /// Time.time of the last spawn, or of the last frame a spawn was blocked, so the interval only
    /// counts while a spawn is allowed.
    /// </summary>
    private float tableSpawnTime;
    private float spawnTableSecond;
    private SpaceDinerJobFoodRobot foodRobot;
    private SpaceDinerJobDrinkRobot drinkRobot;
    private SpaceDinerHibachiChef hibachiChef;
    /// <summary>
    /// Holds a value while the first tables are seeded; ServerUpdate spawns nothing until it is
    /// null again.
    /// </summary>
    private Coroutine startTableCoroutine;

    /// <summary>
    /// Sent to clients as the job information message; holds the starting player count and the
    /// served and failed plate counts.
    /// </summary>
    private SpaceDinerJobInformation jobInformation = new SpaceDinerJobInformation();
    private List<SpaceDinerJobTable> allTables = new List<SpaceDinerJobTable>();
    private List<SpaceDinerJobTable> tablesInUse = new List<SpaceDinerJobTable>();
    /// <summary>
    /// NextTable always takes entry 0, so the order set by ShuffleTables, and the appending of
    /// cleared tables at the end, decides which table comes next.
    /// </summary>
    private List<SpaceDinerJobTable> freeTables = new List<SpaceDinerJobTable>();

    /// <summary>
    /// A null value means the UI load has been requested but has not finished yet.
    /// </summary>
    private Dictionary<PlayerController, UISpaceDiner> uiInstances = new Dictionary<PlayerController, UISpaceDiner>();
    #endregion

    protected override void NetworkStart(HawkNetworkObject networkObject)
    {
        base.NetworkStart(networkObject);

        // Components already registered are handled now, and the callbacks catch the ones assigned
        // or removed later.
        if (Guid.TryParse(dinerTableGuidsStr, out var dinerTableGuid))
        {
            var guidComponents = GUIDComponentManager.Instance.GetGUIDComponents(dinerTableGuid);
            if (guidComponents != null)
            {
                foreach (var guidComponent in guidComponents)
                {
                    OnTableAssigned_Internal(guidComponent);
                }
            }
            
            GUIDComponentManager.Instance.AddAssignedCallback(dinerTableGuid, OnTableAssigned_Internal);
            GUIDComponentManager.Instance.AddUnassignedCallback(dinerTableGuid, OnTableUnassigned_Internal);
        }

        if (Guid.TryParse(foodRobotGUIDStr, out var foodRobotGuid))
        {
            var foodGuidComponent = GUIDComponentManager.Instance.GetFirstGUIDComponent(foodRobotGuid);
            if (foodGuidComponent)
            {
                foodRobot = foodGuidComponent.GetComponent<SpaceDinerJobFoodRobot>();
            }
        }

        if (Guid.TryParse(drinkRobotGuidStr, out var drinkRobotGuid))
        {
            var foodGuidComponent = GUIDComponentManager.Instance.GetFirstGUIDComponent(drinkRobotGuid);
            if (foodGuidComponent)
            {
                drinkRobot = foodGuidComponent.GetComponent<SpaceDinerJobDrinkRobot>();
            }
        }

        if (Guid.TryParse(chefGuidStr, out var chefGuid))
        {
            var foodGuidComponent = GUIDComponentManager.Instance.GetFirstGUIDComponent(chefGuid);
            if (foodGuidComponent)
            {
                hibachiChef = foodGuidComponent.GetComponent<SpaceDinerHibachiChef>();
                if (hibachiChef)
                {
                    hibachiChef.StopDialog();
                }
            }
        }

        var jobTimer = GetComponent<JobMissionTimer>();
        if (jobTimer)
        {
            // This handler always returns true, so when the timer runs out the job counts as a
            // success.
            jobTimer.onTimerFinishedShouldJobSuccess += OnTimerFinishedShouldJobSuccess;
        }
    }

    private bool OnTimerFinishedShouldJobSuccess(PlayerController controller)
    {
        return true;
    }

    private void OnTableAssigned_Internal(GUIDComponent component)
    {
        var table = component.GetComponent<SpaceDinerJobTable>();
        if (!table)
        {
            return;
        }
            
        // Components without a table are ignored and never enter allTables.
        allTables.Add(table);
        OnTableAssigned(table);
    }

    private void OnTableUnassigned_Internal(GUIDComponent component)
    {
        var table = component.GetComponent<SpaceDinerJobTable>();
        if (!table)
        {
            return;
        }
            
        allTables.Remove(table);
        OnTableUnassigned(table);

        // Losing any table fails the whole job.
        ServerJobFailed("Area unloaded");
    }

    private void OnTableAssigned(SpaceDinerJobTable table)
    {
        if (!table)
        {
            return;
        }

        table.onServerTableCleared += OnServerTableCleared;
        table.onTablePopulated += OnTablePopulated;
        table.onTableEatingFood += OnTableEatingFood;
        // Gives the table a reference to this mission; OnDisable passes null.
        table.AssignJobMission(this);

        var tableTimer = table.GetComponent<SpaceDinerJobTableDisplayOrder>();
        if (tableTimer)
        {
            tableTimer.onRanOutOfTime += OnTableRanOutOfTime;
            tableTimer.onBadMood += OnTableBadMood;
        }
    }

    private void OnTableUnassigned(SpaceDinerJobTable table)
    {
        if (!table)
        {
            return;
        }
            
        table.onTablePopulated -= OnTablePopulated;
        table.onServerTableCleared -= OnServerTableCleared;
        table.onTableEatingFood -= OnTableEatingFood;
        
        var tableTimer = table.GetComponent<SpaceDinerJobTableDisplayOrder>();
        if (tableTimer)
        {
            tableTimer.onRanOutOfTime -= OnTableRanOutOfTime;
            tableTimer.onBadMood -= OnTableBadMood;
        }
    }
    
    private void OnServerTableCleared(SpaceDinerJobTable table)
    {
        tablesInUse.Remove(table);
        // Repopulating clears the table first, so it may be listed already.
        if (!freeTables.Contains(table))
        {
            freeTables.Add(table);
        }
    }

    private void OnTablePopulated(SpaceDinerJobTable table)
    {
        // The lists change only on the server, but the sound plays on every instance that has
        // local players on the job.
        if (networkObject != null && networkObject.IsServer())
        {
            tablesInUse.Add(table);
            freeTables.Remove(table);
        }

        if (GetLocalControllersOnJob().Count > 0 && !string.IsNullOrEmpty(newTableSound) && table)
        {
            RuntimeManager.PlayOneShot(newTableSound, table.transform.position);
        }
    }

    private void OnTableEatingFood(SpaceDinerJobTable table)
    {
        tablesInUse.Remove(table);
        // Adds one plate per customer at the table, so a table of 3 adds 3 to platesSuccess.
        jobInformation.platesSuccess += table.GetCustomersCount();
        ServerSendJobInformation();

        if (GetLocalControllersOnJob().Count > 0 && !string.IsNullOrEmpty(completeTableSound) && table)
        {
            RuntimeManager.PlayOneShot(completeTableSound, table.transform.position);
        }
    }

    private void OnTableBadMood(SpaceDinerJobTable table)
    {
        if (GetLocalControllersOnJob().Count > 0 && !string.IsNullOrEmpty(orderLateSound) && table)
        {
            RuntimeManager.PlayOneShot(orderLateSound, table.transform.position);
        }
    }

    private void OnTableRanOutOfTime(SpaceDinerJobTable table)
    {
        // With the default of 3, the third timeout brings this to zero.
        failedOrdersTillJobFailed--;
        jobInformation.platesFailed += 1;
        if (failedOrdersTillJobFailed <= 0)
        {
            // Fails the job after a 0.3 second delay instead of at once.
            StartCoroutine(EWaitForJobFail());
        }

        if (GetLocalControllersOnJob().Count > 0 && !string.IsNullOrEmpty(orderFailedSound) && table)
        {
            RuntimeManager.PlayOneShot(orderFailedSound, table.transform.position);
        }

        if (hibachiChef)
        {
            hibachiChef.ServerPlayMissedOrderDialog();
        }

        ServerSendJobInformation();
    }

    public override void StartJob(JobDispensorBehaviour jobDispensor, List<PlayerController> controllers)
    {
        jobInformation.startingPlayerCount = controllers.Count;
        // Every known table starts out free when the job starts.
        freeTables.AddRange(allTables);
        base.StartJob(jobDispensor, controllers);

        // For example, 3 players gives 20 - (2 * 2) = 16 seconds between spawns.
        spawnTableSecond = spawnTableRateSecond - ((controllers.Count - 1) * reduceSpawnRatePerPerson);

        ShuffleTables();

        if (hibachiChef)
        {
            hibachiChef.ServerSetOnJob(true);
        }

        if (foodRobot)
        {
            foodRobot.ServerEnableMachine();
        }

        if (drinkRobot)
        {
            drinkRobot.ServerEnableMachine();
        }
        
        // Keeps the handle so ServerUpdate can tell that seeding is still running.
        startTableCoroutine = StartCoroutine(StartTableCoroutine());
    }

    IEnumerator EWaitForJobFail()
    {
        yield return new WaitForSeconds(0.3f);
        ServerJobFailed("Failed too many times");
    }
    
    IEnumerator StartTableCoroutine()
    {
        var waitTime = new WaitForSeconds(2.0f);
        // With 1 starting player the index is 0; with more players than entries it stops at the
        // last entry. Each seeded table comes 2 seconds after the one before.
        var index = Mathf.Min(jobInformation.startingPlayerCount - 1, minStartTablesPlayers.Length - 1);
        if (minStartTablesPlayers != null && minStartTablesPlayers.Length > 0)
        {
            var minStartTables = minStartTablesPlayers[index];
            for (int i = 0; i < minStartTables; i++)
            {
                NextTable();
                yield return waitTime;
            }
        }
        
        // Clearing the handle lets ServerUpdate take over spawning.
        startTableCoroutine = null;
    }

    protected override void ServerUpdate()
    {
        base.ServerUpdate();

        if (CanSpawnNewTable() && startTableCoroutine == null)
        {
            // Spawns at once when no table is in use; otherwise it waits until a full interval has
            // passed.
            if (tablesInUse.Count == 0 || Time.time - tableSpawnTime > spawnTableSecond)
            {
                tableSpawnTime = Time.time;
                NextTable();
            }
        }
        else
        {
            // Resetting the timer while at the cap means a full interval must pass after space
            // frees up before the next spawn.
            tableSpawnTime = Time.time;
        }
    }

    private void NextTable()
    {
        if (HasJobFinished())
        {
            return;
        }

        if (freeTables.Count > 0)
        {
            // Repopulates the first free table; the lists themselves change only in the table
            // event handlers.
            freeTables[0].ServerRepopulateTable(this);
        }
    }

    private void ShuffleTables()
    {
        for (int i = 0; i < freeTables.Count; i++)
        {
            // Swaps each position with a random position anywhere in the list.
            int helper = UnityEngine.Random.Range(0, freeTables.Count); 
            var helperValue = freeTables[i];
            freeTables[i] = freeTables[helper];
            freeTables[helper] = helperValue;
        }
    }

    protected override void OnServerJobFinished()
    {
        base.OnServerJobFinished();
        foreach (var table in allTables)
        {
            if (!table)
            {
                continue;
            }
            table.ServerClearTable(true);
        }

        if (foodRobot)
        {
            foodRobot.ServerClear();
            foodRobot.ServerDisableMachine();
        }

        if (drinkRobot)
        {
            drinkRobot.ServerClear();
            drinkRobot.ServerDisableMachine();
        }

        if (hibachiChef)
        {
            hibachiChef.ServerSetOnJob(false);
        }
    }

    protected override void ServerJobFinished(PlayerController playerController)
    {
        base.ServerJobFinished(playerController);

        // Reward is platesSuccess times the per-plate rate, divided by starting players with
        // integer division; for example, 10 plates at 5 with 2 players gives 50 / 2 = 25.
        var index = Mathf.Min(jobInformation.startingPlayerCount - 1, moneyPerPlatePlayers.Length - 1);
        if (moneyPerPlatePlayers != null && moneyPerPlatePlayers.Length > 0)
        {
            var rewardMoney = jobInformation.platesSuccess * moneyPerPlatePlayers[index];
            rewardMoney = rewardMoney / jobInformation.startingPlayerCount;
            UnitySingleton<RewardManager>.Instance.ServerReward(playerController, RewardType.Money,  rewardMoney);        
        }
    }

    protected override void OnClientJobStarted(PlayerController playerController, ulong jobStartedTimeStep)
    {
        base.OnClientJobStarted(playerController, jobStartedTimeStep);
        foreach (var table in allTables)
        {
            if (!table)
            {
                continue;
            }
            table.JobMissionLocalPlayerStarted(playerController);
        }

        if (!uiInstances.ContainsKey(playerController))
        {
            // The null placeholder stops a second load. The callback checks that the key is still
            // present, because OnClientJobFinished removes it if the job ends before the load
            // completes, and in that case the instance is released.
            uiInstances[playerController] = null;
            if (spaceDinerUI != null && spaceDinerUI.RuntimeKeyIsValid())
            {
                playerController.GetPlayerControllerUI().CreateUIOnGameplayCanvas(spaceDinerUI, (x) =>
                {
                    if (x is UISpaceDiner ui)
                    {
                        if (uiInstances.ContainsKey(playerController))
                        {
                            ui.Show();
                            uiInstances[playerController] = ui;
                        }
                        else
                        {
                            if (x)
                            {
                                // Releases a UI that loaded after this player's job had already
                                // finished.
                                Addressables.ReleaseInstance(x.gameObject);
                            }
                        }
                    }
                    else if (x)
                    {
                        // Releases a loaded object that is not a UISpaceDiner.
                        Addressables.ReleaseInstance(x.gameObject);
                    }
                });
            }
        }
    }

    protected override void OnClientJobFinished(PlayerController playerController)
    {
        base.OnClientJobFinished(playerController);
        foreach (var table in allTables)
        {
            if (!table)
            {
                continue;
            }
            table.JobMissionLocalPlayerFinished(playerController);
        }

        if (uiInstances.TryGetValue(playerController, out var ui))
        {
            if (ui)
            {
                ui.Hide();
                Addressables.ReleaseInstance(ui.gameObject);
            }
            uiInstances.Remove(playerController);
        }
    }

    protected override void OnClientJobInformation(PlayerController playerController)
    {
        base.OnClientJobInformation(playerController);
        if (objective&& !objectiveText.IsEmpty && jobInformation.startingPlayerCount > 0)
        {
            var index = Mathf.Min(jobInformation.startingPlayerCount - 1, moneyPerPlatePlayers.Length - 1);
            if (moneyPerPlatePlayers != null && moneyPerPlatePlayers.Length > 0)
            {
                // The objective text gets the total money earned, without the split by player
                // count; for example, 10 plates at 5 gives 50.
                var localizedString = objectiveText.GetLocalizedString(jobInformation.platesSuccess * moneyPerPlatePlayers[index]);
                objective.SetJobObjective(localizedString, playerController, true);      
            }
        }

        if (uiInstances.TryGetValue(playerController, out var ui))
        {
            if (ui)
            {
                // The crossed count shown equals the number of failed plates.
                ui.SetCrossedCount(jobInformation.platesFailed);
            }
        }
    }

    protected override void OnDisable()
    {
        base.OnDisable();

        if (allTables != null)
        {
            foreach (var table in allTables)
            {
                if (!table)
                {
                    continue;
                }
                // Clears each table's reference to this mission.
                table.AssignJobMission(null);
            }    
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        if (uiInstances != null)
        {
            foreach (var kvp in uiInstances)
            {
                if (kvp.Value)
                {
                    kvp.Value.Hide();
                    Addressables.ReleaseInstance(kvp.Value.gameObject);
                }
            }
            
            uiInstances.Clear();
            uiInstances = null;
        }

        // Callbacks are removed only while the manager still exists, and through the raw instance.
        if (UnitySingleton<GUIDComponentManager>.InstanceExists)
        {
            if (Guid.TryParse(dinerTableGuidsStr, out var dinerTableGuid))
            {
                UnitySingleton<GUIDComponentManager>.GetRawInstance()
                    .RemoveAssignedCallback(dinerTableGuid, OnTableAssigned_Internal);
                UnitySingleton<GUIDComponentManager>.GetRawInstance()
                    .RemoveUnassignedCallback(dinerTableGuid, OnTableUnassigned_Internal);
            }    
        }

        if (allTables != null)
        {
            foreach (var table in allTables)
            {
                // Unsubscribes this mission's handlers from every table before the list is
                // emptied.
                OnTableUnassigned(table);
            }
            
            allTables.Clear();
        }
    }

    public override IHawkMessage GetJobInformationMessage()
    {
        return jobInformation;
    }

    public SpaceDinerJobOrderData[] GetPotentialOrders()
    {
        return potentialOrders;
    }

    public byte GetRandomPotentialOrderIndex()
    {
        if (potentialOrders != null && potentialOrders.Length > 0)
        {
            // The upper bound is exclusive, so the result is always a valid index below the array
            // length.
            return (byte)UnityEngine.Random.Range(0, potentialOrders.Length);
        }
        return 0;
    }

    bool CanSpawnNewTable()
    {
        // Counts every controller on the job, not only local ones.
        var maxTables = GetControllersOnJob().Count * tablesPerPerson;
        return tablesInUse.Count < maxTables;
    }

    internal SpaceDinerJobOrderData GetOrder(byte orderid)
    {
        if (potentialOrders == null || potentialOrders.Length == 0)
        {
            return null;
        }

        // An out-of-range index returns null, as an empty array does.
        if (orderid < potentialOrders.Length)
        {
            return potentialOrders[orderid];
        }
        return null;
    }
}
