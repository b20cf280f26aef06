/*
 * Plays a self-triggered cutscene for nearby players after an item is spawned. The server turns
 * spawnItems' onItemSpawned into a broadcast RPC. Each receiver checks the requirements itself
 * and, if they are met, has the data struct run the cutscene for the players inside
 * controllersRadius.
 */
using HawkNetworking;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// Pairs a cutscene with the radius that selects its players. Both must be set for Trigger to do
/// anything.
/// </summary>
[Serializable]
struct SpaceCraftDamaged_EngineCoreFoundCutsceneData
{
    [SerializeField] private MissionCommonComponentCutsceneSequence cutscene;
    [SerializeField] private PlayerControllersRadius controllersRadius;

    private Coroutine cutsceneCoroutine;

    public void Trigger()
    {
        if (!this.IsValid())
            return;

        // Any other cutscene mode logs an error naming the cutscene object and plays nothing.
        if (this.cutscene.GetCutsceneMode() != MissionCommonComponentCutscene.MissionCommonComponentCutsceneMode.SELF_TRIGGER)
        {
            Debug.LogError("Cutscene must be set to " + MissionCommonComponentCutscene.MissionCommonComponentCutsceneMode.SELF_TRIGGER.ToString() + " " + this.cutscene.gameObject.name, this.cutscene.gameObject);
            return;
        }

        // Once a coroutine handle has been stored, later Trigger calls return here instead of
        // starting a second run.
        if (this.cutsceneCoroutine != null)
            return;

        // The coroutine runs on the cutscene's own component, so Unity stops it if that object is
        // disabled or destroyed.
        this.cutsceneCoroutine = this.cutscene.StartCoroutine(this.Cutscene());
    }

    private IEnumerator Cutscene()
    {
        // Players are gathered once, when the coroutine starts; anyone entering the radius later
        // is not added.
        List<PlayerController> playerControllers = this.controllersRadius.GetPlayerControllers();
        yield return this.cutscene.CutsceneManual(playerControllers);
        this.cutsceneCoroutine = null;
    }


    public bool IsValid()
    {
        if (!this.controllersRadius || !this.cutscene)
            return false;

        return true;
    }
}

public class SpaceCraftDamaged_EngineCoreFoundCutscene : HawkNetworkSubBehaviour
{
    [SerializeField] private SpaceCraftDamaged_EngineCoreFoundCutsceneData cutsceneData;
    [SerializeField] private MissionCommonComponentRequirements requirements;
    [SerializeField] private MissionCommonComponentTriggerSpawnItems spawnItems;


    private byte RPC_CLIENT_TRIGGER_CUTSCENE;



    public override void RegisterRPCs(HawkNetworkObject networkObject)
    {
        base.RegisterRPCs(networkObject);

        this.RPC_CLIENT_TRIGGER_CUTSCENE = networkObject.RegisterRPC(this.ClientTriggerCutscene, RPCValidateMask.Server);
    }

    public override void NetworkStart(HawkNetworkObject networkObject)
    {
        base.NetworkStart(networkObject);

        this.spawnItems.onItemSpawned += this.OnItemSpawned;
    }

    private void OnItemSpawned(HawkNetworkBehaviour networkBehaviour)
    {
        // Clients also receive the spawn event, but only the server sends the RPC, so each spawn
        // gives one broadcast.
        if (!this.networkObject.IsServer())
            return;

        this.networkObject.SendRPC(this.RPC_CLIENT_TRIGGER_CUTSCENE, RPCRecievers.All);
    }

    private void ClientTriggerCutscene(HawkNetReader reader, HawkRPCInfo info)
    {
        // The requirements are checked on each receiver, so a peer where they are not met skips
        // the cutscene.
        if (this.requirements.IsRequirementsMet())
            this.cutsceneData.Trigger();
    }
}
