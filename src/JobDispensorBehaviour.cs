using System.Collections.Generic;
using HawkNetworking;
using UnityEngine;
using UnityEngine.AddressableAssets;

/// <summary>
/// Hands out a job: a player's request (RequestJob, or the optional interaction) reaches the
/// server, which spawns the job mission prefab and starts it for that player. One job at a time,
/// and not for a player who is already on a job.
/// </summary>
public class JobDispensorBehaviour : HawkNetworkBehaviour
{
    [SerializeField] private AssetReference jobMissionPrefab;
    [SerializeField] private Transform jobSpawnTransform;
    [SerializeField] private ActionInteractBasic actionInteract;

    private byte RPC_SERVER_REQUEST_JOB;

    private JobMission activeJob;
    private bool bSpawningJob;

    protected override void RegisterRPCs(HawkNetworkObject networkObject)
    {
        base.RegisterRPCs(networkObject);

        RPC_SERVER_REQUEST_JOB = networkObject.RegisterRPC(ServerRequestJob);
    }

    protected override void NetworkStart(HawkNetworkObject networkObject)
    {
        base.NetworkStart(networkObject);

        if (actionInteract)
        {
            actionInteract.onInteract += RequestJob;
            actionInteract.isAllowedToInteract.AddCallback(IsAllowedToRequestJob);
        }
    }

    public void RequestJob(PlayerController playerController)
    {
        if (networkObject != null && playerController && playerController.networkObject != null)
            networkObject.SendRPC(RPC_SERVER_REQUEST_JOB, RPCRecievers.Server, playerController.networkObject.GetNetworkID());
    }

    /// <summary>
    /// Server: spawns the job and starts it for the players who are not on a job yet.
    /// </summary>
    public void ServerStartJob(List<PlayerController> controllers)
    {
        if (networkObject == null || !networkObject.IsServer() || activeJob || bSpawningJob)
            return;
        if (jobMissionPrefab == null || !jobMissionPrefab.RuntimeKeyIsValid())
            return;

        var jobControllers = controllers.FindAll(x => x && !JobMission.GetJobOfController(x));
        if (jobControllers.Count == 0)
            return;

        bSpawningJob = true;
        Transform at = jobSpawnTransform ? jobSpawnTransform : transform;
        NetworkPrefab.SpawnNetworkPrefab(jobMissionPrefab, (networkBehaviour) =>
        {
            bSpawningJob = false;
            var jobMission = networkBehaviour ? networkBehaviour.GetComponent<JobMission>() : null;
            if (!jobMission)
            {
                Debug.LogError($"{name}: the job prefab has no JobMission");
                return;
            }

            activeJob = jobMission;
            jobMission.StartJob(this, jobControllers);
        }, at.position, at.rotation);
    }

    private bool IsAllowedToRequestJob(PlayerController playerController)
    {
        return !activeJob && !bSpawningJob && !JobMission.GetJobOfController(playerController);
    }

    private void ServerRequestJob(HawkNetReader reader, HawkRPCInfo info)
    {
        var controller = HawkNetworkManager.DefaultInstance.FindNetworkBehaviour<PlayerController>(reader.ReadUInt32());
        if (controller && controller.networkObject.GetOwner() == info.sender)
            ServerStartJob(new List<PlayerController>() { controller });
    }
}
