/*
 * Runs a networked cooking robot. The server turns a food name into a queue entry and broadcasts
 * it to every peer. Each peer appends the entry to its queue, shows it on the display slots, and
 * plays the head entry's dialog and animator trigger. Animation events drive the rest: SpawnFood
 * has the server spawn the prefab and slide it along the belt points, and Finished pops the head
 * and starts the next entry. The buttons go off while the queue fills every display slot. While
 * players stand in the idle area, a loop broadcasts random idle lines that peers play only when
 * nothing is queued.
 */
using System.Collections;
using System.Collections.Generic;
using HawkNetworking;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Events;

internal class SpaceDinerJobFoodRobot : HawkNetworkBehaviour
{
    /// <summary>
    /// Looked up by foodName on the server and by byte index in queue entries, so it must be in the
    /// same order on every peer and hold at most 256 entries.
    /// </summary>
    [SerializeField]
    private SpaceDinerJobFoodRobotData[] robotDatas;
    /// <summary>
    /// Waypoints that spawned food is moved through in order; null entries are skipped.
    /// </summary>
    [SerializeField]
    private Transform[] beltPoints;
    [SerializeField]
    private DynamicObjectLimitSpawner limitSpawner;
    /// <summary>
    /// One slot per queue position; its length is also the queue size at which the server turns the
    /// buttons off.
    /// </summary>
    [SerializeField]
    private SpaceDinerJobQueueDisplay[] displays;
    [SerializeField]
    private NPCDialogScriptableObject[] idleDialogs;
    [SerializeField]
    private PredicateComponent allowedIdleDialogPredicate;
    [SerializeField]
    private WobblyPlayerCharacterTriggerNonNetworked idleDialogArea;
    /// <summary>
    /// Bounds in seconds for the random pause between idle dialog broadcasts.
    /// </summary>
    [SerializeField]
    private float idleDialogMinTime = 4f;
    [SerializeField]
    private float idleDialogMaxTime = 10f;
    [SerializeField]
    private TouchButtonSet[] buttons;

    /// <summary>
    /// Handles returned by RegisterRPCs and used to address each RPC when sending.
    /// </summary>
    private byte RPC_CLIENT_COOK;
    private byte RPC_CLIENT_PLAY_IDLE_DIALOG;
    private byte RPC_CLIENT_CLEAR_COOKING_QUEUE;

    private Animator animator;
    /// <summary>
    /// True from the animator trigger until AnimationEvent_Finished; while set, NextCooking starts
    /// nothing.
    /// </summary>
    private bool bCooking;
    /// <summary>
    /// Pending cook orders, where entry 0 is cooking or cooks next. The list is created on the
    /// first ClientCook, so it can be null before then.
    /// </summary>
    private List<SpaceDinerJobCookQueue> nextThingToCook;
    private Coroutine idleDialogCoroutine;

    /// <summary>
    /// Set to true in Awake, so ServerEnableMachine has to run once before the buttons come on.
    /// </summary>
    private bool bServerMachineDisabled;

    /// <summary>
    /// Network payload for one order: which robotData entry and which of its dialogs. The dialog is
    /// chosen on the server so every peer plays the same line, and both fields are written and read
    /// in the same order.
    /// </summary>
    private struct SpaceDinerJobCookQueue : IHawkMessage
    {
        public byte robotDataIndex;
        public byte robotDialogIndex;

        public void Deserialize(HawkNetReader reader)
        {
            robotDataIndex = reader.ReadByte();
            robotDialogIndex = reader.ReadByte();
        }

        public void Serialize(HawkNetWriter writer)
        {
            writer.Write(robotDataIndex);
            writer.Write(robotDialogIndex);
        }
    }

    [System.Serializable]
    private struct SpaceDinerJobFoodRobotData
    {
        public string foodName;
        public string triggerName;
        public AssetReference prefab;
        public Transform spawnTransform;
        public NPCDialogScriptableObject[] dialogs;
        public Mesh displayMesh;
    }

    [System.Serializable]
    private struct SpaceDinerJobQueueDisplay
    {
        public MeshFilter meshFilter;
        public MeshRenderer renderer;
    }

    protected override void Awake()
    {
        base.Awake();

        if (buttons != null)
        {
            foreach(TouchButtonSet set in buttons)
            {
                set.SetOn(false, false, false);
            }
        }

        bServerMachineDisabled = true;
        // With no queue yet, this hides every display slot.
        UpdateDisplay();
    }

    protected override void RegisterRPCs(HawkNetworkObject networkObject)
    {
        base.RegisterRPCs(networkObject);

        RPC_CLIENT_COOK = networkObject.RegisterRPC(ClientCook);
        RPC_CLIENT_PLAY_IDLE_DIALOG = networkObject.RegisterRPC(ClientPlayIdleDialog);
        RPC_CLIENT_CLEAR_COOKING_QUEUE = networkObject.RegisterRPC(ClientClearCookingQueue);
    }

    protected override void NetworkStart(HawkNetworkObject networkObject)
    {
        base.NetworkStart(networkObject);

        animator = GetComponent<Animator>();

        // Players who were already inside when the object started raised no enter event, so the
        // loop is started here.
        if (idleDialogArea.ContainsPlayers())
        {
            OnFirstPlayerEnterIdleDialog(null);
        }

        idleDialogArea.onFirstPlayerEnter += OnFirstPlayerEnterIdleDialog;
        idleDialogArea.onLastPlayerExit += OnLastPlayerExitIdleDialog;
    }

    private void OnFirstPlayerEnterIdleDialog(PlayerCharacter playerCharacter)
    {
        // Stops any running loop first so two idle loops never overlap.
        if (idleDialogCoroutine != null)
        {
            StopCoroutine(idleDialogCoroutine);
        }

        idleDialogCoroutine = StartCoroutine(ServerUpdateIdleDialog());
    }

    private void OnLastPlayerExitIdleDialog(PlayerCharacter playerCharacter)
    {
        if (idleDialogCoroutine != null)
        {
            StopCoroutine(idleDialogCoroutine);
            idleDialogCoroutine = null;
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        // Removes the destroy callbacks so food that outlives the robot does not call back into
        // it.
        if (spawnedFood != null)
        {
            foreach (DynamicObject food in spawnedFood)
            {
                if (food)
                {
                    food.onDestroy.RemoveCallback(OnServerFoodDestroyed);
                }
            }
        }
    }

    public void ServerEnableMachine()
    {
        if (networkObject == null || !networkObject.IsServer())
        {
            return;
        }

        // Returns early when the machine is already enabled, so the buttons are not set again.
        if (!bServerMachineDisabled)
        {
            return;
        }

        if (buttons != null)
        {
            foreach (TouchButtonSet set in buttons)
            {
                set.SetOn(true, true, true);
            }
        }

        bServerMachineDisabled = false;
    }

    public void ServerDisableMachine()
    {
        if (networkObject == null || !networkObject.IsServer())
        {
            return;
        }

        if (bServerMachineDisabled)
        {
            return;
        }

        if (buttons != null)
        {
            foreach (TouchButtonSet set in buttons)
            {
                set.SetOn(false, true, true);
            }
        }

        bServerMachineDisabled = true;
    }

    public void ServerClear()
    {
        if (networkObject == null || !networkObject.IsServer())
        {
            return;
        }

        if (spawnedFood != null)
        {
            // Walks backwards so indices stay valid even if the list shrinks during the loop; the
            // list is emptied afterwards.
            for (int i = spawnedFood.Count - 1; i >= 0; --i)
            {
                if (spawnedFood[i])
                {
                    VanishComponent.VanishAndDestroy(spawnedFood[i].gameObject);
                }
            }

            spawnedFood.Clear();
        }

        // Every peer drops its queue and resets its animator.
        networkObject.SendRPC(RPC_CLIENT_CLEAR_COOKING_QUEUE, RPCRecievers.All);
    }

    private IEnumerator ServerUpdateIdleDialog()
    {
        if (idleDialogs == null || idleDialogs.Length == 0)
        {
            yield break;
        }

        PlayerNPCDialog dialog = GetComponent<PlayerNPCDialog>();

        while (true)
        {
            // Random.Range with floats can return either bound, so the pause is 4 to 10 seconds
            // with the default values.
            float secondsTillNextDialog = Random.Range(idleDialogMinTime, idleDialogMaxTime);

            float time = Time.time;
            while (Time.time - time < secondsTillNextDialog)
            {
                yield return null;
            }

            byte idleDialog = (byte)Random.Range(0, idleDialogs.Length);
            // Sent unreliably, so a lost idle line is simply not played.
            networkObject.SendRPCUnreliable(RPC_CLIENT_PLAY_IDLE_DIALOG, RPCRecievers.All, idleDialog);

            // Waits for the line to end before the next pause starts, so pauses are measured from
            // the end of a line.
            while (dialog.IsPlayingDialog())
            {
                yield return null;
            }
        }
    }

    public void ServerCookFood(string foodName)
    {
        if (networkObject == null || !networkObject.IsServer())
        {
            return;
        }

        for (int i = 0; i < robotDatas.Length; ++i)
        {
            if (robotDatas[i].foodName == foodName)
            {
                SpaceDinerJobCookQueue cookQueue = default;
                cookQueue.robotDataIndex = (byte)i;

                // The dialog index stays 0 when there are no dialogs; NextCooking checks it
                // against the array length before using it.
                if (robotDatas[i].dialogs != null)
                {
                    cookQueue.robotDialogIndex = (byte)Random.Range(0, robotDatas[i].dialogs.Length);
                }

                networkObject.SendRPC(RPC_CLIENT_COOK, RPCRecievers.All, cookQueue.SerializeNonAlloc());

                // Turns the buttons off once the queue holds one entry per display slot, for
                // example 3 entries with 3 displays.
                if (nextThingToCook.Count >= displays.Length)
                {
                    ServerDisableMachine();
                }
                return;
            }
        }
    }

    private void AnimationEvent_Finished()
    {
        bCooking = false;

        if (networkObject != null && networkObject.IsServer())
        {
            // Checked before the head is removed. With 3 displays, a full queue of 3 re-enables
            // the buttons here and then drops to 2.
            if (nextThingToCook.Count >= displays.Length)
            {
                ServerEnableMachine();
            }
        }

        if (nextThingToCook.Count > 0)
        {
            nextThingToCook.RemoveAt(0);
        }

        UpdateDisplay();
        // Starts the next queued entry, if any, now that bCooking is false.
        NextCooking();
    }

    /// <summary>
    /// Animation event carrying the food name. Only the server acts on it: it spawns that entry's
    /// prefab at its spawnTransform through limitSpawner, which then calls OnServerFoodSpawned.
    /// </summary>
    private void AnimationEvent_SpawnFood(string foodName)
    {
        if (networkObject == null || !networkObject.IsServer())
        {
            return;
        }

        for (int i = 0; i < robotDatas.Length; ++i)
        {
            if (robotDatas[i].foodName == foodName)
            {
                if (limitSpawner)
                {
                    limitSpawner.ServerSpawn(robotDatas[i].prefab, OnServerFoodSpawned, robotDatas[i].spawnTransform.position, robotDatas[i].spawnTransform.rotation);
                }
                return;
            }
        }
    }

    /// <summary>
    /// Server-side list of spawned food that still exists, so ServerClear can remove it.
    /// </summary>
    private List<DynamicObject> spawnedFood;

    private void OnServerFoodSpawned(DynamicObject dynamicObject)
    {
        if (dynamicObject)
        {
            if (spawnedFood == null)
            {
                spawnedFood = new List<DynamicObject>();
            }

            spawnedFood.Add(dynamicObject);

            dynamicObject.onDestroy.AddCallback(OnServerFoodDestroyed);

            // Coroutines cannot start on an inactive object, so belt movement is skipped in that
            // case.
            if (gameObject.activeInHierarchy)
            {
                StartCoroutine(ConveyorBeltUpdate(dynamicObject));
            }
        }
    }

    private void OnServerFoodDestroyed(HawkNetworkBehaviour networkBehaviour)
    {
        DynamicObject dynamicObject = networkBehaviour as DynamicObject;
        if (spawnedFood != null && dynamicObject)
        {
            spawnedFood.Remove(dynamicObject);
        }
    }

    /// <summary>
    /// One shared yield instruction reused by every belt coroutine, instead of allocating one per
    /// step.
    /// </summary>
    private static WaitForFixedUpdate forFixedUpdate = new WaitForFixedUpdate();

    private IEnumerator ConveyorBeltUpdate(DynamicObject dynamicObject)
    {
        if (beltPoints == null || !dynamicObject)
        {
            yield break;
        }

        Rigidbody rigidbody = dynamicObject.GetRigidbody();

        if (!rigidbody)
        {
            yield break;
        }

        // Made kinematic so MovePosition drives the body without physics pushing it off the belt;
        // it is restored at the end.
        rigidbody.isKinematic = true;

        for (int i = 0; i < beltPoints.Length; ++i)
        {
            Transform nextBeltPoint = beltPoints[i];

            if (nextBeltPoint)
            {
                Vector3 currentPoint = dynamicObject.transform.position;
                Vector3 targetPoint = nextBeltPoint.position;

                float time = Time.time;
                // Travel time at 5 units per second; a point 10 units away takes 2 seconds.
                float seconds = (currentPoint - targetPoint).magnitude / 5f;
                // t is the progress in fixed time. On the last step it can pass 1, and
                // Vector3.Lerp clamps it, so the object ends exactly on the point.
                for (float t = 0f; t <= 1f; )
                {
                    yield return forFixedUpdate;
                    t = (Time.fixedTime - time) / seconds;
                    // The body can be destroyed mid-move, so it is checked on every step.
                    if (rigidbody)
                    {
                        rigidbody.MovePosition(Vector3.Lerp(currentPoint, targetPoint, t));
                    }
                }
            }
        }

        if (rigidbody)
        {
            rigidbody.isKinematic = false;
        }
    }

    private void NextCooking()
    {
        if (nextThingToCook == null || nextThingToCook.Count == 0)
        {
            return;
        }

        if (bCooking)
        {
            return;
        }

        // Entries arrive over the network, so both indexes are bounds-checked before use.
        SpaceDinerJobCookQueue cookQueue = nextThingToCook[0];

        if (robotDatas.Length > 0 && cookQueue.robotDataIndex < robotDatas.Length)
        {
            SpaceDinerJobFoodRobotData data = robotDatas[cookQueue.robotDataIndex];

            if (data.dialogs != null && data.dialogs.Length > 0 && cookQueue.robotDialogIndex < data.dialogs.Length)
            {
                PlayerNPCDialog dialog = GetComponent<PlayerNPCDialog>();
                if (dialog)
                {
                    dialog.PlayDialog(data.dialogs[cookQueue.robotDialogIndex], NPCDialogType.ActionFeedback, true, this);
                }
            }

            if (animator)
            {
                // bCooking is set only when an animator exists to play the trigger and raise its
                // events.
                bCooking = true;
                animator.SetTrigger(robotDatas[cookQueue.robotDataIndex].triggerName);
            }
        }
    }

    private void UpdateDisplay()
    {
        if (displays != null)
        {
            int size = nextThingToCook != null ? nextThingToCook.Count : 0;
            // Shows the first min(displays, queued) slots. For example, 4 displays with 2 queued
            // shows slots 0 and 1 and hides slots 2 and 3.
            int length = Mathf.Min(displays.Length, size);

            int i = 0;
            for (; i < length; ++i)
            {
                SpaceDinerJobQueueDisplay display = displays[i];
                display.renderer.enabled = true;
                display.meshFilter.sharedMesh = robotDatas[nextThingToCook[i].robotDataIndex].displayMesh;
            }

            for (; i < displays.Length; ++i)
            {
                displays[i].renderer.enabled = false;
            }
        }
    }

    private void ClientClearCookingQueue(HawkNetReader reader, HawkRPCInfo info)
    {
        if (nextThingToCook != null)
        {
            nextThingToCook.Clear();
            UpdateDisplay();
            bCooking = false;
            // Rebind followed by Update(0) returns the animator to its default state at once,
            // which stops a half-played cook animation.
            animator.Rebind();
            animator.Update(0f);
        }
    }

    private void ClientPlayIdleDialog(HawkNetReader reader, HawkRPCInfo info)
    {
        // Each peer decides locally: the line is dropped if the predicate fails, a cook is
        // running, or orders are queued.
        if (allowedIdleDialogPredicate && !allowedIdleDialogPredicate.IsTrue())
        {
            return;
        }

        if (bCooking)
        {
            return;
        }

        if (nextThingToCook != null && nextThingToCook.Count > 0)
        {
            return;
        }

        byte index = reader.ReadByte();

        // The index comes from the sender, so it is range-checked.
        if (idleDialogs == null || idleDialogs.Length == 0 || index >= idleDialogs.Length)
        {
            return;
        }

        PlayerNPCDialog dialog = GetComponent<PlayerNPCDialog>();

        if (dialog)
        {
            dialog.PlayDialog(idleDialogs[index], NPCDialogType.Idle, false, null);
        }
    }

    private void ClientCook(HawkNetReader reader, HawkRPCInfo info)
    {
        SpaceDinerJobCookQueue cookQueue = reader.ReadSubHawkMessage<SpaceDinerJobCookQueue>();

        if (nextThingToCook == null)
        {
            nextThingToCook = new List<SpaceDinerJobCookQueue>();
        }

        nextThingToCook.Add(cookQueue);

        UpdateDisplay();

        // While a cook is running the new entry just waits; AnimationEvent_Finished picks it up
        // later.
        if (bCooking)
        {
            return;
        }

        NextCooking();
    }

    /// <summary>
    /// Editor gizmos: a sphere on each belt point and a line between consecutive points.
    /// </summary>
    private void OnDrawGizmos()
    {
        if (beltPoints == null)
        {
            return;
        }

        Gizmos.color = Color.green;

        if (beltPoints.Length > 1)
        {
            for(int i = 0; i < beltPoints.Length - 1; ++i)
            {
                Gizmos.DrawSphere(beltPoints[i].position, 0.2f);
                Gizmos.DrawLine(beltPoints[i].position, beltPoints[i + 1].position);
            }

            if (beltPoints.Length > 1)
            {
                Gizmos.DrawSphere(beltPoints[beltPoints.Length - 1].position, 0.2f);
            }
        }
        else if (beltPoints.Length > 0)
        {
            Gizmos.DrawSphere(beltPoints[0].position, 0.2f);
        }

    }
}
