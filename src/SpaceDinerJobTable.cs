/*
 * Runs a diner table on the server and mirrors its customer list on every peer.
 * ServerRepopulateTable clears the table, spawns NPCs on a random subset of shuffled seats and
 * sets the order timer. It records each NPC's network ID in a packet that is sent one frame later
 * to all clients and the server. ClientSendNPCs compares the received IDs with the previous ones,
 * removes NPCs that are gone and waits for new ones to exist locally before adding them to npcs.
 * Food entering the item trigger is matched against NPC orders, and the table eats once all orders
 * are met. The table is cleared when every NPC finishes eating or when time runs out.
 */
using HawkNetworking;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Events;

/// <summary>
/// Wire format is a one-byte count followed by each ID as a uint32, so the list holds at most 255
/// IDs; a larger count would wrap when cast to byte.
/// </summary>
internal class SpaceDinerJobTableNPCsPacket : IHawkMessage
{
    public List<uint> npcNetworkids = new List<uint>();
    /// <summary>
    /// Not serialized; it holds the waits started for IDs that are not yet present locally, so the
    /// next packet can stop them.
    /// </summary>
    public List<Coroutine> awaitingNPCsCoroutines;

    public void Deserialize(HawkNetReader reader)
    {
        // Clearing first makes the list hold exactly the latest packet's IDs.
        npcNetworkids.Clear();

        var count = reader.ReadByte();
        for (int i = 0; i < count; i++)
        {
            npcNetworkids.Add(reader.ReadUInt32());
        }
    }

    public void Serialize(HawkNetWriter writer)
    {
        var count = (byte)npcNetworkids.Count;
        writer.Write(count);

        for (int i = 0; i < count; i++)
        {
            writer.Write(npcNetworkids[i]);
        }
    }
}

[DisallowMultipleComponent]
[RequireComponent(typeof(SpaceDinerJobTableDisplayOrder))]
class SpaceDinerJobTable : HawkNetworkBehaviour
{
    [SerializeField]
    private float minOrderTime = 30;

    [SerializeField]
    private float orderTimeNPCMul = 1.5f;

    /// <summary>
    /// onServerNPCSpawned fires only on the server when a spawn callback succeeds, while
    /// onTablePopulated and onTableEatingFood fire on receivers of the matching RPCs.
    /// </summary>
    internal event Action<SpaceDinerJobTable> onTablePopulated;
    internal event Action<SpaceDinerJobTable> onNPCsUpdated;
    internal event Action<SpaceDinerJobTable, SpaceDinerJobNPC> onServerNPCSpawned;

    internal event Action<SpaceDinerJobTable> onTableEatingFood;
    internal event Action<SpaceDinerJobTable> onServerTableCleared;

    private byte RPC_CLIENT_SEND_NPCS;
    private byte RPC_CLIENT_TRIGGER_TABLE_UNHAPPY;
    private byte RPC_CLIENT_TRIGGER_TABLE_ANGRY;

    private byte RPC_CLIENT_TABLE_EATING;
    private byte RPC_CLIENT_TABLE_POPULATED;

    [SerializeField]
    private SpaceDinerJobTableSeat[] seats;

    [SerializeField]
    private AssetReference npcPrefab;

    [SerializeField]
    private ColliderTriggerEvent itemTrigger;

    private SpaceDinerJobTableNPCsPacket npcsPacket = new SpaceDinerJobTableNPCsPacket();

    private SpaceDinerJobTableDisplayOrder displayOrder;
    private Coroutine sendPacketCoroutine;

    /// <summary>
    /// The server fills this as spawns complete, and other peers fill it through
    /// OnClientNPCAvaliable. Entries can become destroyed objects, which is why most loops test
    /// each entry first.
    /// </summary>
    List<SpaceDinerJobNPC> npcs;

    /// <summary>
    /// While set, delivered food is ignored; it is reset by clearing or repopulating.
    /// </summary>
    bool bRanOutOfTime;

    /// <summary>
    /// Reused buffer holding the IDs from before the latest packet, used for the comparison in
    /// ClientSendNPCs.
    /// </summary>
    List<uint> previousNPCs;

    protected override void RegisterRPCs(HawkNetworkObject networkObject)
    {
        base.RegisterRPCs(networkObject);
        RPC_CLIENT_SEND_NPCS = networkObject.RegisterRPC(ClientSendNPCs, HawkNetworkObject.ServerFull);
        RPC_CLIENT_TRIGGER_TABLE_UNHAPPY = networkObject.RegisterRPC(ClientTriggerTableUnhappy, HawkNetworkObject.ServerFull);
        RPC_CLIENT_TRIGGER_TABLE_ANGRY = networkObject.RegisterRPC(ClientTriggerTableAngry, HawkNetworkObject.ServerFull);
        RPC_CLIENT_TABLE_EATING = networkObject.RegisterRPC(ClientTableEating, HawkNetworkObject.ServerFull);
        RPC_CLIENT_TABLE_POPULATED = networkObject.RegisterRPC(ClientTablePopulated, HawkNetworkObject.ServerFull);
    }

    protected override void NetworkStart(HawkNetworkObject networkObject)
    {
        base.NetworkStart(networkObject);

        // itemTrigger must be assigned, or this subscription throws.
        itemTrigger.onTriggerEnter.AddListener(OnItemTriggerEnter);

        displayOrder = GetComponent<SpaceDinerJobTableDisplayOrder>();
    }

    private void OnItemTriggerEnter(ColliderTriggerEvent triggerEvent, Collider collider)
    {
        if (npcs == null || npcs.Count == 0)
        {
            return;
        }

        if (bRanOutOfTime)
        {
            return;
        }

        var dynamicObject = collider.GetComponentInParent<DynamicObject>();
        if (dynamicObject && dynamicObject.gameObject.activeInHierarchy && dynamicObject.networkObject != null)
        {
            for (int i = 0; i < npcs.Count; i++)
            {
                var npc = npcs[i];
                // Only NPCs whose HasOrder is false are offered the item. The first whose
                // CheckOrder accepts it consumes it, and the loop stops so one item serves one
                // NPC.
                if (!npc.HasOrder())
                {
                    if (npc.CheckOrder(dynamicObject))
                    {
                        VanishComponent.VanishAndDestroy(dynamicObject.gameObject);
                        dynamicObject.gameObject.SetActive(false);

                        // Eating starts as soon as every live NPC reports HasOrder.
                        if (HasCompletedAllOrders())
                        {
                            ServerTableEatFood();
                        }

                        break;
                    }
                }
            }
        }


    }

    public void ServerRepopulateTable(SpaceDinerJobMission jobMission)
    {
        if (networkObject == null || !networkObject.IsServer())
        {
            return;
        }

        // Passing false leaves the timer alone, since it is set again below.
        ServerClearTable(false);

        // Get Random Table Seats
        List<SpaceDinerJobTableSeat> mixedTableSeats = new List<SpaceDinerJobTableSeat>(seats);
        // Swaps each slot with a random slot, so the first npcCount entries are a random pick of
        // seats.
        for (int i = 0; i < mixedTableSeats.Count; i++)
        {
            var random = UnityEngine.Random.Range(0, mixedTableSeats.Count);
            var temp = mixedTableSeats[random];

            mixedTableSeats[random] = mixedTableSeats[i];
            mixedTableSeats[i] = temp;
        }

        bRanOutOfTime = false;
        // The int Range excludes the max, so 4 seats give 1 to 3 NPCs and a single seat gives 1.
        var npcCount = UnityEngine.Random.Range(1, mixedTableSeats.Count);
        // The list is created once and reused after ServerClearTable empties it.
        if (npcs == null) npcs = new List<SpaceDinerJobNPC>(npcCount);
        for (int i = 0; i < npcCount; i++)
        {
            var tableSeat = mixedTableSeats[i];
            var transform = tableSeat.seat;

            // List and packet updates happen per NPC inside the spawn callback. If the table is
            // gone or the spawned object is not an NPC, that object is destroyed over the network.
            NetworkPrefab.SpawnNetworkPrefab(npcPrefab, x =>
            {
                var npc = (x as SpaceDinerJobNPC);
                if (this && npc)
                {
                    if (jobMission)
                    {
                        // Without a mission the NPC is spawned with no order set.
                        npc.ServerSetOrder(jobMission, tableSeat.foodPlacement, jobMission.GetRandomPotentialOrderIndex());
                    }

                    npc.onFinishedEating += OnServerNPCFinishedEating;

                    npcs.Add(npc);
                    npcsPacket.npcNetworkids.Add(npc.networkObject.GetNetworkID());
                    // Each call restarts the send coroutine, so several spawns finishing in one
                    // frame produce a single RPC.
                    ServerSendPacket();

                    onServerNPCSpawned?.Invoke(this, npc);
                }
                else
                {
                    if (x)
                    {
                        x.networkObject.Destroy();
                    }
                }
            }, transform.position, transform.rotation);
        }

        // Calculate Time Left
        var npcMul = (npcCount-1) * orderTimeNPCMul;
        // With minOrderTime 30 and a multiplier of 1.5: 1 NPC gives npcMul 0 and keeps 30 s, 2
        // NPCs give 45 s, and 3 NPCs give 90 s.
        var timeLeft = minOrderTime;
        if (npcMul > 0)
        {
            timeLeft *= npcMul;
        }
        // The timer is set immediately, before the spawn callbacks have necessarily run.
        displayOrder.ServerSetTimeLeft(timeLeft);

        // Send RPC to Clients
        networkObject.SendRPC(RPC_CLIENT_TABLE_POPULATED, RPCRecievers.AllClients);
    }

    /// <summary>
    /// Returns early while any live NPC is still eating; destroyed entries are skipped. Clearing
    /// with false keeps the timer value.
    /// </summary>
    private void OnServerNPCFinishedEating(SpaceDinerJobNPC npc)
    {
        for (int i = 0; i < npcs.Count; i++)
        {
            if (npcs[i] && !npcs[i].HasFinishedEating())
            {
                return;
            }
        }

        ServerClearTable(false);
    }

    public void ServerClearTable(bool bResetTime = true)
    {
        if (networkObject == null || !networkObject.IsServer())
        {
            return;
        }

        if (npcs == null)
        {
            return;
        }

        for (int i = 0; i < npcs.Count; i++)
        {
            if (npcs[i])
            {
                VanishComponent.VanishAndDestroy(npcs[i].gameObject);
            }
        }

        // Sending the now-empty ID list lets other peers remove their NPCs through the comparison
        // in ClientSendNPCs.
        npcsPacket.npcNetworkids.Clear();
        npcs.Clear();

        bRanOutOfTime = false;
        ServerSendPacket();

        // With the default of true, clearing also zeroes the timer; the repopulate and
        // finished-eating paths pass false.
        if (bResetTime)
        {
            displayOrder.ServerSetTimeLeft(0);
        }

        onServerTableCleared?.Invoke(this);
    }

    internal void ServerTableEatFood()
    {
        if (networkObject == null || !networkObject.IsServer())
        {
            return;
        }

        if (npcs == null)
        {
            return;
        }

        SpaceDinerJobNPCAnimationData animationData;
        animationData = new SpaceDinerJobNPCAnimationData();
        animationData.bEatFood = true;

        // ServerSetAnimation returns without sending unless its own networkObject is on the
        // server.
        for (int i = 0; i < npcs.Count; i++)
        {
            if (npcs[i])
            {
                var animation = npcs[i].GetComponentInChildren<SpaceDinerJobNPCAnimation>();
                if (animation)
                {
                    animation.ServerSetAnimation(animationData);
                }
            }
        }

        if (displayOrder)
        {
            // Stops the countdown so a table that is already eating cannot run out of time.
            displayOrder.ServerDisableTimer();
        }

        networkObject.SendRPC(RPC_CLIENT_TABLE_EATING, RPCRecievers.AllClients);
    }

    internal void ServerUnhappy()
    {
        if (networkObject == null || !networkObject.IsServer())
        {
            return;
        }

        if (npcs == null)
        {
            return;
        }

        networkObject.SendRPC(RPC_CLIENT_TRIGGER_TABLE_UNHAPPY, RPCRecievers.AllClients);
    }

    /// <summary>
    /// Unlike ServerUnhappy, this has no npcs check; it is called from ServerRanOutOfTime after
    /// that check has passed.
    /// </summary>
    void ServerAngry()
    {
        if (networkObject == null || !networkObject.IsServer())
        {
            return;
        }

        networkObject.SendRPC(RPC_CLIENT_TRIGGER_TABLE_ANGRY, RPCRecievers.AllClients);
    }

    internal void ServerRanOutOfTime()
    {
        if (networkObject == null || !networkObject.IsServer())
        {
            return;
        }

        if (npcs == null)
        {
            return;
        }

        SpaceDinerJobNPCAnimationData animationData;
        animationData = new SpaceDinerJobNPCAnimationData();
        animationData.bRanOutOfTime = true;

        for (int i = 0; i < npcs.Count; i++)
        {
            if (npcs[i])
            {
                var animation = npcs[i].GetComponentInChildren<SpaceDinerJobNPCAnimation>();
                if (animation)
                {
                    animation.ServerSetAnimation(animationData);
                }
            }
        }

        // Set before the delayed clear, so food arriving during the wait is ignored.
        bRanOutOfTime = true;

        ServerAngry();

        // StartCoroutine cannot run on an inactive GameObject, so the delay is only started when
        // the table is active.
        if (gameObject.activeInHierarchy)
        {
            StartCoroutine(ServerRanOutOfTimeInternal());
        }
        else
        {
            ServerRanOutOfTimeInternal();
        }
    }

    IEnumerator ServerRanOutOfTimeInternal()
    {
        // Gives the ran-out-of-time animation and angry reaction 1.5 seconds before the table is
        // cleared with the timer reset.
        yield return new WaitForSeconds(1.5f);

        ServerClearTable();
    }

    private void ServerSendPacket()
    {
        if (networkObject == null || !networkObject.IsServer())
        {
            return;
        }

        // Restarting the pending send collapses bursts of changes into one packet.
        if (sendPacketCoroutine != null)
        {
            StopCoroutine(sendPacketCoroutine);
        }

        sendPacketCoroutine = StartCoroutine(ServerSendPacketCoroutine());
    }
    IEnumerator ServerSendPacketCoroutine()
    {
        // Waits one frame so all changes made in the current frame are batched.
        yield return null;

        // Raised on the server before sending; other peers raise it as their list changes.
        OnNPCsUpdated();
        networkObject.SendRPC(RPC_CLIENT_SEND_NPCS, true, RPCRecievers.AllClients | RPCRecievers.Server, npcsPacket.SerializeNonAlloc());
    }

    internal void ShowNPCOrders(PlayerController controller)
    {
        if (npcs != null)
        {
            foreach (var npc in npcs)
            {
                npc.ShowNPCOrder(controller);
            }
        }
    }

    internal void HideNPCOrders(PlayerController controller)
    {
        if (npcs != null)
        {
            foreach (var npc in npcs)
            {
                npc.HideNPCOrder(controller);
            }
        }
    }

    private void OnNPCsUpdated()
    {
        onNPCsUpdated?.Invoke(this);
    }

    /// <summary>
    /// Only the server destroys the remaining NPCs. The loop runs backwards because
    /// OnClientNPCRemoved removes entries from npcs.
    /// </summary>
    protected override void OnDestroy()
    {
        base.OnDestroy();

        if (npcs != null)
        {
            for (int i = npcs.Count - 1; i >= 0; i--)
            {
                if (npcs[i] && networkObject != null && networkObject.IsServer())
                {
                    npcs[i].networkObject.Destroy();
                    OnClientNPCRemoved(npcs[i]);
                }
            }
        }
    }

    void ClientTablePopulated(HawkNetReader reader, HawkRPCInfo info)
    {
        onTablePopulated?.Invoke(this);
    }

    void ClientTableEating(HawkNetReader reader, HawkRPCInfo info)
    {
        onTableEatingFood?.Invoke(this);
    }

    void ClientTriggerTableAngry(HawkNetReader reader, HawkRPCInfo info)
    {
        if (npcs == null)
        {
            return;
        }

        for (int i = 0; i < npcs.Count; i++)
        {
            if (npcs[i])
            {
                npcs[i].TriggerAngry();
            }
        }
    }

    void ClientTriggerTableUnhappy(HawkNetReader reader, HawkRPCInfo info)
    {
        if (npcs == null)
        {
            return;
        }

        for (int i = 0; i < npcs.Count; i++)
        {
            if (npcs[i])
            {
                npcs[i].TriggerUnhappy();
            }
        }
    }

    /// <summary>
    /// Payload is the serialized SpaceDinerJobTableNPCsPacket, sent by ServerSendPacketCoroutine.
    /// </summary>
    void ClientSendNPCs(HawkNetReader reader, HawkRPCInfo info)
    {
        // Cache Previous NPCs
        if (previousNPCs == null)
        {
            // Snapshot taken before Deserialize overwrites the shared ID list.
            previousNPCs = new List<uint>(npcsPacket.npcNetworkids);
        }
        else
        {
            previousNPCs.Clear();
            previousNPCs.AddRange(npcsPacket.npcNetworkids);
        }

        npcsPacket.Deserialize(reader.ReadBytesAndSize());

        // Check Removed NPCs
        for (int i = 0; i < previousNPCs.Count; i++)
        {
            if (!npcsPacket.npcNetworkids.Contains(previousNPCs[i]))
            {
                // The lookup may return null if the NPC is already gone; OnClientNPCRemoved then
                // skips unhooking the callback.
                var npc = (HawkNetworkManager.DefaultInstance.FindNetworkBehaviour(previousNPCs[i]) as SpaceDinerJobNPC);
                OnClientNPCRemoved(npc);
            }
        }

        // Waits left from the previous packet are stopped, so an ID dropped since then is not
        // added late.
        if (npcsPacket.awaitingNPCsCoroutines == null) npcsPacket.awaitingNPCsCoroutines = new List<Coroutine>();
        for (int i = 0; i < npcsPacket.awaitingNPCsCoroutines.Count; i++)
        {
            if (npcsPacket.awaitingNPCsCoroutines[i] != null)
            {
                StopCoroutine(npcsPacket.awaitingNPCsCoroutines[i]);
            }
        }
        npcsPacket.awaitingNPCsCoroutines.Clear();

        // Check Added NPCs
        for (int i = 0; i < npcsPacket.npcNetworkids.Count; i++)
        {
            // Ids that are new or not yet in npcs are waited for, because their objects may
            // not exist on this peer yet.
            var id = npcsPacket.npcNetworkids[i];
            // An ID is awaited if it is new, or if no live entry in npcs carries it. On the server
            // npcs already holds the spawned NPCs, so this check keeps them from being added
            // twice.
            if (!previousNPCs.Contains(id) || npcs == null || !npcs.Exists(n => n && n.networkObject != null && n.networkObject.GetNetworkID() == id))
            {
                npcsPacket.awaitingNPCsCoroutines.Add(StartCoroutine(NetworkCoroutine.WaitUntillNetworkObjectAvaliable<SpaceDinerJobNPC>(id, OnClientNPCAvaliable)));
            }
        }
    }
    /// <summary>
    /// Null results are ignored. Hooking onDestroy lets the list drop the NPC if it is destroyed
    /// without a packet removing it.
    /// </summary>
    private void OnClientNPCAvaliable(SpaceDinerJobNPC npc)
    {
        if (npcs == null)
            npcs = new List<SpaceDinerJobNPC>();

        if (npc)
        {
            npcs.Add(npc);
            npc.onDestroy.AddCallback(OnClientNPCDestroyed);
            OnNPCsUpdated();
        }
    }

    /// <summary>
    /// Handles removal found by comparing packets, unhooking the destroy callback first so
    /// OnClientNPCDestroyed does not also fire for it.
    /// </summary>
    void OnClientNPCRemoved(SpaceDinerJobNPC npc)
    {
        if (npcs == null)
            return;

        if (npc)
        {
            npc.onDestroy.RemoveCallback(OnClientNPCDestroyed);
        }

        npcs.Remove(npc);
        OnNPCsUpdated();
    }

    /// <summary>
    /// Handles an NPC destroyed while still listed.
    /// </summary>
    void OnClientNPCDestroyed(HawkNetworkBehaviour npc)
    {
        if (npcs == null)
            return;

        npcs.Remove((npc as SpaceDinerJobNPC));
        OnNPCsUpdated();
    }

    internal bool HasCustomers()
    {
        return npcs != null && npcs.Count > 0;
    }

    internal int GetCustomersCount()
    {
        if (npcs == null)
            return 0;

        return npcs.Count;
    }

    /// <summary>
    /// Returns true for a null or empty list, and destroyed entries are ignored. Example: two live
    /// NPCs where one has HasOrder false gives false.
    /// </summary>
    internal bool HasCompletedAllOrders()
    {
        if (npcs != null)
        {
            foreach (var npc in npcs)
            {
                if (npc && !npc.HasOrder())
                {
                    return false;
                }
            }
        }

        return true;
    }

    /**
     * Client only
     */
    internal void AssignJobMission(SpaceDinerJobMission jobMission)
    {
        // These client helpers forward to the display order fetched in NetworkStart, and they do
        // nothing before it is found.
        if (displayOrder)
        {
            displayOrder.AssignJobMission(jobMission);
        }
    }

    /**
     * Client only
     */
    internal void JobMissionLocalPlayerStarted(PlayerController controller)
    {
        if (displayOrder)
        {
            displayOrder.JobMissionLocalPlayerStarted(controller);
        }
    }

    /**
     * Client only
     */
    internal void JobMissionLocalPlayerFinished(PlayerController controller)
    {
        if (displayOrder)
        {
            displayOrder.JobMissionLocalPlayerFinished(controller);
        }
    }
}
