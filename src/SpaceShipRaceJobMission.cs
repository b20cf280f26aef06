/*
 * A race job that, on top of the base race behaviour, spawns its object spawners on Awake and
 * destroys them when the job ends or the component is destroyed. Spawned player ships start with
 * their gears up, and the rich presence status shows this job's key.
 */
using UnityEngine;

class SpaceShipRaceJobMission : RaceJobMission
{
    const string Key_Status_SpaceShipRacingJob = "#Status_Space_ShipRaceJob";
    
    protected override void Awake()
    {
        base.Awake();

        // Each spawner returns early unless running on the server.
        foreach (var objectSpawner in objectSpawners)
		{
            objectSpawner.Spawn();
        }
    }

    protected override void DestoryJob()
    {
        base.DestoryJob();

        // OnDestroy calls Destroy again; the spawner's own flag makes the second call do nothing.
        foreach (var objectSpawner in objectSpawners)
		{
			objectSpawner.Destroy();
		}
    }

	protected override void OnDestroy()
	{
		base.OnDestroy();
		
		foreach (var objectSpawner in objectSpawners)
		{
			objectSpawner.Destroy();
		}
	}

	protected override void OnVehicleSpawned(PlayerVehicle playerVehicle)
	{
        base.OnVehicleSpawned(playerVehicle);
        
        var shipMovement = playerVehicle.GetComponent<PlayerSpaceShipMovement>();
        if (shipMovement)
        {
            shipMovement.ServerSetGearsDown(false);
        }
	}

    public override void ApplyRichPresence()
	{
		UnitySingleton<RichPresenceManager>.Instance.SetStatus_Display(Key_Status_SpaceShipRacingJob);
	}

    [SerializeField] SpaceShipRaceObjectSpawner[] objectSpawners;
}
