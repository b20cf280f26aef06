/*
 * The server keeps the players on this job in controllersOnJob, and each peer keeps its own
 * players in localControllersOnJob. The static jobMissions list lets GetJobOfController find a
 * player's job, so a player is never put on two jobs. StartJob fills the list, watches each
 * player's onDestroy, then broadcasts one started RPC per player followed by the job information.
 * Every per-player finish goes through ServerPlayerFinishedJob; when the list empties,
 * ServerEndJob runs its hooks and destroys the object, and bJobFinished makes sure that happens
 * once. Subclasses add behaviour through the virtual hooks and GetJobInformationMessage.
 */
using System;
using System.Collections.Generic;
using HawkNetworking;
using UnityEngine;

/// <summary>
/// A job a group of players takes at a JobDispensorBehaviour. The server starts it (StartJob) and
/// finishes it for each player, with success or failure (ServerJobCompleted, ServerJobFailed, a
/// quit, the JobMissionTimer, the player leaving); every peer hears each local player's start and
/// finish and each update of the job information. When the last player is done the job ends and
/// is destroyed (DestoryJob).
/// </summary>
public class JobMission : HawkNetworkBehaviour
{
    /// <summary>
    /// Every awake JobMission, added in Awake and removed in OnDestroy; GetJobOfController scans
    /// it.
    /// </summary>
    private static readonly List<JobMission> jobMissions = new List<JobMission>();

    /// <summary>
    /// StartJob stops taking players at this count, so with 4 and six requested players the last
    /// two are left off the job.
    /// </summary>
    [SerializeField] protected int maxPlayers = 4;

    /// <summary>
    /// Server: the players still on the job.
    /// </summary>
    protected List<PlayerController> controllersOnJob = new List<PlayerController>();

    /// <summary>
    /// Every peer: this machine's players on the job.
    /// </summary>
    protected List<PlayerController> localControllersOnJob = new List<PlayerController>();

    /// <summary>
    /// May be null; it is only used to clear a finishing local player's objective line.
    /// </summary>
    protected JobMissionObjective objective;

    private byte RPC_CLIENT_JOB_STARTED;
    private byte RPC_CLIENT_JOB_FINISHED;
    private byte RPC_CLIENT_JOB_INFORMATION;
    private byte RPC_SERVER_QUIT_JOB;

    /// <summary>
    /// Set once by StartJob, so a second StartJob call does nothing.
    /// </summary>
    private bool bJobStarted;
    /// <summary>
    /// Set once by ServerEndJob; together with bJobStarted it limits ServerUpdate to the running
    /// job.
    /// </summary>
    private bool bJobFinished;

    protected override void Awake()
    {
        base.Awake();

        objective = GetComponent<JobMissionObjective>();
        jobMissions.Add(this);
    }

    protected virtual void OnEnable()
    {
    }

    protected virtual void OnDisable()
    {
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        jobMissions.Remove(this);
        // The cast to object skips only true nulls, so a destroyed controller still in the list is
        // also unsubscribed and cannot call back into this job.
        foreach (var controller in controllersOnJob)
        {
            if ((object)controller != null)
                controller.onDestroy.RemoveCallback(OnControllerDestroyed);
        }
    }

    protected override void RegisterRPCs(HawkNetworkObject networkObject)
    {
        base.RegisterRPCs(networkObject);

        // The client RPCs are registered with RPCValidateMask.Server, while ServerQuitJob has no
        // mask and instead checks the sender against the player's owner.
        RPC_CLIENT_JOB_STARTED = networkObject.RegisterRPC(ClientJobStarted, RPCValidateMask.Server);
        RPC_CLIENT_JOB_FINISHED = networkObject.RegisterRPC(ClientJobFinished, RPCValidateMask.Server);
        RPC_CLIENT_JOB_INFORMATION = networkObject.RegisterRPC(ClientJobInformation, RPCValidateMask.Server);
        RPC_SERVER_QUIT_JOB = networkObject.RegisterRPC(ServerQuitJob);
    }

    private void Update()
    {
        if (bJobStarted && !bJobFinished && networkObject != null && networkObject.IsServer())
            ServerUpdate();
    }

    /// <summary>
    /// The job a player is on, or null.
    /// </summary>
    internal static JobMission GetJobOfController(PlayerController playerController)
    {
        foreach (var jobMission in jobMissions)
        {
            // The Unity truth test skips missions that are destroyed but still listed.
            if (jobMission && jobMission.IsControllerOnJob(playerController))
                return jobMission;
        }
        return null;
    }

    /// <summary>
    /// Server: the job starts for these players (at most maxPlayers).
    /// </summary>
    public virtual void StartJob(JobDispensorBehaviour jobDispensor, List<PlayerController> controllers)
    {
        if (bJobStarted || networkObject == null || !networkObject.IsServer())
            return;

        bJobStarted = true;
        // Read once, so every started RPC carries the same start timestep.
        ulong jobStartedTimeStep = HawkNetworkManager.DefaultInstance.GetTimestep();

        foreach (var controller in controllers)
        {
            if (controllersOnJob.Count >= maxPlayers)
                break;
            // Skips null entries, repeats in the given list, and players already on another job.
            if (!controller || controllersOnJob.Contains(controller) || GetJobOfController(controller))
                continue;

            controllersOnJob.Add(controller);
            controller.onDestroy.AddCallback(OnControllerDestroyed);
            ServerJobStarted(controller);
        }
        // Runs after every player has been added and before any RPC is sent.
        ServerJobStarted();

        foreach (var controller in new List<PlayerController>(controllersOnJob))
            networkObject.SendRPC(RPC_CLIENT_JOB_STARTED, RPCRecievers.All, controller.networkObject.GetNetworkID(), jobStartedTimeStep);
        // Sent after the started RPCs, so that, if they arrive in order, peers already list their
        // local players when OnClientJobInformation runs.
        ServerSendJobInformation();

        // With nobody added the job fails at once; ServerFinishAll has nobody to finish, so it
        // ends and destroys the job.
        if (controllersOnJob.Count == 0)
            ServerJobFailed("No players");
    }

    public virtual void ServerJobStarted()
    {
    }

    public virtual void ServerJobStarted(PlayerController playerController)
    {
    }

    protected virtual void ServerUpdate()
    {
    }

    public bool IsControllerOnJob(PlayerController playerController)
    {
        // controllersOnJob is only filled on the server, so on a client this returns false and
        // GetJobOfController returns null.
        return playerController && controllersOnJob.Contains(playerController);
    }

    public bool HasJobFinished()
    {
        return bJobFinished;
    }

    public List<PlayerController> GetControllersOnJob()
    {
        // This is the live list; finishing players while looping over it changes it, which is why
        // IterateControllersOnJob loops over a copy.
        return controllersOnJob;
    }

    public List<PlayerController> GetLocalControllersOnJob()
    {
        return localControllersOnJob;
    }

    public void IterateControllersOnJob(Action<PlayerController> action)
    {
        foreach (var controller in new List<PlayerController>(controllersOnJob))
            action(controller);
    }

    public void ServerJobCompleted()
    {
        ServerFinishAll(true, null);
    }

    public void ServerJobFailed(string reason)
    {
        ServerFinishAll(false, reason);
    }

    public void ServerJobFailed(PlayerController playerController, string reason)
    {
        // Fails only this player; the job ends only if this was its last player.
        ServerPlayerFinishedJob(playerController, false, reason);
    }

    /// <summary>
    /// Any peer: the player leaves the job, which counts as failing it.
    /// </summary>
    public void QuitJob(PlayerController playerController)
    {
        if (networkObject != null && playerController && playerController.networkObject != null)
            networkObject.SendRPC(RPC_SERVER_QUIT_JOB, RPCRecievers.Server, playerController.networkObject.GetNetworkID());
    }

    /// <summary>
    /// Server: sends GetJobInformationMessage to every peer, which then runs OnClientJobInformation
    /// for its players on the job.
    /// </summary>
    public void ServerSendJobInformation()
    {
        if (networkObject == null || !networkObject.IsServer())
            return;

        var message = GetJobInformationMessage();
        // A null message goes out as an empty array, which ClientJobInformation takes as nothing
        // to read.
        networkObject.SendRPC(RPC_CLIENT_JOB_INFORMATION, RPCRecievers.All, message != null ? message.SerializeNonAlloc() : new byte[0]);
    }

    public virtual IHawkMessage GetJobInformationMessage()
    {
        return null;
    }

    public virtual void ApplyRichPresence()
    {
    }

    /// <summary>
    /// Server: the player is done with the job, with success or not.
    /// </summary>
    internal void ServerPlayerFinishedJob(PlayerController playerController, bool bSuccess, string reason)
    {
        // Remove is false for a player not on the job, so a second finish for the same player,
        // such as a quit after the timer ran out, does nothing.
        if (networkObject == null || !networkObject.IsServer() || !controllersOnJob.Remove(playerController))
            return;

        playerController.onDestroy.RemoveCallback(OnControllerDestroyed);
        Debug.Log($"{name}: {(playerController ? playerController.name : "a player")} {(bSuccess ? "completed" : "failed")} the job{(string.IsNullOrEmpty(reason) ? "" : " (" + reason + ")")}");

        ServerJobFinished(playerController);
        if (playerController && playerController.networkObject != null)
            networkObject.SendRPC(RPC_CLIENT_JOB_FINISHED, RPCRecievers.All, playerController.networkObject.GetNetworkID(), bSuccess);

        // The last player to finish ends the job.
        if (controllersOnJob.Count == 0)
            ServerEndJob();
    }

    private void ServerFinishAll(bool bSuccess, string reason)
    {
        if (networkObject == null || !networkObject.IsServer() || bJobFinished)
            return;

        // Loops over a copy because each call removes a player. The final removal already ends the
        // job, so the call below only matters when the list was empty, and bJobFinished stops a
        // second run.
        foreach (var controller in new List<PlayerController>(controllersOnJob))
            ServerPlayerFinishedJob(controller, bSuccess, reason);
        ServerEndJob();
    }

    private void ServerEndJob()
    {
        if (bJobFinished)
            return;

        // Set before the hooks, so a finish reached again from inside them returns early.
        bJobFinished = true;
        OnServerJobFinished();
        ServerJobFinished();
        DestoryJob();
    }

    protected virtual void OnServerJobFinished()
    {
    }

    protected virtual void ServerJobFinished()
    {
    }

    protected virtual void ServerJobFinished(PlayerController playerController)
    {
    }

    protected virtual void DestoryJob()
    {
        // A networked destroy removes the job on every peer; Destroy is the fallback when it was
        // never networked.
        if (networkObject != null)
            networkObject.Destroy();
        else
            Destroy(gameObject);
    }

    protected virtual void OnClientJobStarted(PlayerController playerController, ulong jobStartedTimeStep)
    {
    }

    protected virtual void OnClientJobFinished(PlayerController playerController)
    {
    }

    protected virtual void OnClientJobInformation(PlayerController playerController)
    {
    }

    private void OnControllerDestroyed(HawkNetworkBehaviour networkBehaviour)
    {
        // Only subscribed in StartJob, so this runs on the server; it also clears the server
        // machine's own local list.
        var controller = networkBehaviour as PlayerController;
        localControllersOnJob.Remove(controller);
        ServerPlayerFinishedJob(controller, false, "Left the game");
    }

    private void ServerQuitJob(HawkNetReader reader, HawkRPCInfo info)
    {
        var controller = HawkNetworkManager.DefaultInstance.FindNetworkBehaviour<PlayerController>(reader.ReadUInt32());
        // Only the player's owner can make it quit.
        if (controller && controller.networkObject.GetOwner() == info.sender)
            ServerPlayerFinishedJob(controller, false, "Quit");
    }

    private void ClientJobStarted(HawkNetReader reader, HawkRPCInfo info)
    {
        var controller = HawkNetworkManager.DefaultInstance.FindNetworkBehaviour<PlayerController>(reader.ReadUInt32());
        ulong jobStartedTimeStep = reader.ReadUInt64();
        // Each peer keeps only its own players, and ignores a repeated start.
        if (!controller || !controller.IsLocal() || localControllersOnJob.Contains(controller))
            return;

        localControllersOnJob.Add(controller);
        OnClientJobStarted(controller, jobStartedTimeStep);
        ApplyRichPresence();
    }

    private void ClientJobFinished(HawkNetReader reader, HawkRPCInfo info)
    {
        var controller = HawkNetworkManager.DefaultInstance.FindNetworkBehaviour<PlayerController>(reader.ReadUInt32());
        // False for a player that is not local here, so finishes of remote players are ignored.
        if (!controller || !localControllersOnJob.Remove(controller))
            return;

        if (objective)
            objective.ClearJobObjective(controller);
        OnClientJobFinished(controller);
    }

    private void ClientJobInformation(HawkNetReader reader, HawkRPCInfo info)
    {
        byte[] bytes = reader.ReadBytesAndSize();
        // The server's own information is the one that was sent.
        var message = GetJobInformationMessage();
        // Clients load the server's bytes into their message; the server skips this because its
        // message already holds the data, and empty bytes mean there was nothing to load.
        if (message != null && bytes.Length > 0 && !networkObject.IsServer())
            message.Deserialize(new HawkNetReader(bytes));

        foreach (var controller in new List<PlayerController>(localControllersOnJob))
            OnClientJobInformation(controller);
    }
}
