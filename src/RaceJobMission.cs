/*
 * On the server, each job start spawns a networked vehicle prefab asynchronously at the next spawn
 * point, seats the starting player in it and records it. DestoryJob later destroys every recorded
 * vehicle that still exists, before the base teardown runs.
 */
using System.Collections.Generic;
using HawkNetworking;
using UnityEngine;
using UnityEngine.AddressableAssets;

/// <summary>
/// A race job: the server gives each player on it a race vehicle at the next start point and seats
/// them at its wheel; the vehicles go when the job does.
/// </summary>
public class RaceJobMission : JobMission
{
    [SerializeField]
    private AssetReference vehiclePrefab;

    [SerializeField]
    private Transform[] vehicleSpawnPoints;

    private readonly List<PlayerVehicle> spawnedVehicles = new List<PlayerVehicle>();
    private int nextSpawnPoint;

    public override void ServerJobStarted(PlayerController playerController)
    {
        base.ServerJobStarted(playerController);

        if (vehiclePrefab == null || !vehiclePrefab.RuntimeKeyIsValid())
        {
            return;
        }

        // Spawn points are used in turn and wrap around: with 3 points, the fourth start takes
        // index 3 % 3 = 0. With none set, the mission's own transform is used. The counter keeps
        // rising across starts.
        Transform spawnPoint = vehicleSpawnPoints != null && vehicleSpawnPoints.Length > 0
            ? vehicleSpawnPoints[nextSpawnPoint++ % vehicleSpawnPoints.Length]
            : transform;
        NetworkPrefab.SpawnNetworkPrefab(vehiclePrefab, (HawkNetworkBehaviour networkBehaviour) =>
        {
            PlayerVehicle playerVehicle = networkBehaviour ? networkBehaviour.GetComponent<PlayerVehicle>() : null;
            if (!playerVehicle)
            {
                return;
            }

            // The job may have ended while the vehicle loaded.
            if (!this || HasJobFinished())
            {
                // This vehicle never enters spawnedVehicles, so DestoryJob would not remove it; it
                // is destroyed for every peer here instead.
                playerVehicle.networkObject.Destroy();
                return;
            }

            spawnedVehicles.Add(playerVehicle);
            ActionEnterExitInteract seat = playerVehicle.GetComponentInChildren<ActionEnterExitInteract>();
            if (seat && playerController)
            {
                // Interacting with the vehicle's first seat is what seats the player, and
                // PlayerVehicle takes that same first seat as the driver's.
                seat.Interact(playerController);
            }

            OnVehicleSpawned(playerVehicle);
        }, spawnPoint.position, spawnPoint.rotation);
    }

    protected virtual void OnVehicleSpawned(PlayerVehicle playerVehicle)
    {
    }

    protected override void DestoryJob()
    {
        foreach (PlayerVehicle playerVehicle in spawnedVehicles)
        {
            if (playerVehicle && playerVehicle.networkObject != null)
            {
                playerVehicle.networkObject.Destroy();
            }
        }

        spawnedVehicles.Clear();
        base.DestoryJob();
    }
}
