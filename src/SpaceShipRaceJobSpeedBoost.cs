/*
 * A trigger that boosts a player's space ship on entry when the driver is on the parent race job,
 * or when bOverrideJob is set. The component's enabled flag follows its world chunk through load
 * and unload callbacks that Awake registers and OnDestroy removes. The boost sound plays locally
 * and, on the server, is relayed to the other peers by RPC, at most once per cooldown.
 */
using FMODUnity;
using HawkNetworking;
using UnityEngine;

public class SpaceShipRaceJobSpeedBoost : HawkNetworkBehaviour
{
    [SerializeField] float speedMul = 3f;
    [SerializeField] float duration = 1f;

    [SerializeField] [EventRef] string speedBoostSound = "event:/UI/UI_Racing_Boost";
    [SerializeField] bool bOverrideJob;

    byte RPC_CLIENT_SPEED_BOOST;

    const float SpeedBoostSoundCooldown = 0.5f;
    float lastBoostSoundTime;
    
    RaceJobMission raceJobMission;

    Vector2Int chunkPos;

    protected override void Awake()
    {
        base.Awake();

        raceJobMission = GetComponentInParent<RaceJobMission>();

        // The chunk is computed once from the starting position, so callbacks are added and
        // removed under the same key.
        chunkPos = WorldManager.WorldToChunkSpace(transform.position);

        if (UnitySingleton<WorldManager>.Instance)
        {
            enabled = UnitySingleton<WorldManager>.GetRawInstance().IsChunkLoaded(chunkPos);

            UnitySingleton<WorldManager>.GetRawInstance().AddOnSceneChunkLoadedCallback(chunkPos, OnChunkLoaded);
            UnitySingleton<WorldManager>.GetRawInstance().AddOnSceneChunkUnloadedCallback(chunkPos, OnChunkUnloaded);
        }
    }

    void OnChunkLoaded(Vector2Int chunk)
    {
        enabled = true;
    }

    void OnChunkUnloaded(Vector2Int chunk)
    {
        enabled = false;
    }

	protected override void OnDestroy()
	{
		base.OnDestroy();

		if (UnitySingleton<WorldManager>.InstanceExists)
		{
			UnitySingleton<WorldManager>.GetRawInstance().RemoveOnSceneChunkLoadedCallback(chunkPos, OnChunkLoaded);
            UnitySingleton<WorldManager>.GetRawInstance().RemoveOnSceneChunkUnloadedCallback(chunkPos, OnChunkUnloaded);
        }
    }

	protected override void RegisterRPCs(HawkNetworkObject networkObject)
	{
        base.RegisterRPCs(networkObject);
        
        RPC_CLIENT_SPEED_BOOST = networkObject.RegisterRPC(ClientSpeedBoost);
	}
    
    void PlaySpeedBoostSound()
    {
        if (!string.IsNullOrEmpty(speedBoostSound))
		{
			RuntimeManager.PlayOneShot(speedBoostSound, transform.position);
		}
		
		// Play to all clients
        if (networkObject != null && networkObject.IsServer())
        {
            // Others excludes the server, which has already played the sound above.
            networkObject.SendRPC(RPC_CLIENT_SPEED_BOOST, RPCRecievers.Others);
        }
    }
    
    void OnTriggerEnter(Collider other)
	{
		// Ignores trigger colliders, so only a ship's solid colliders count.
		if (other.isTrigger)
			return;
		
        var spaceShip = other.GetComponentInParent<PlayerSpaceShip>();
		if (spaceShip && spaceShip.GetDriverPlayerController())
        {    
            if (bOverrideJob || (raceJobMission && raceJobMission.IsControllerOnJob(spaceShip.GetDriverPlayerController())))
            {
                var movement = spaceShip.GetComponent<PlayerSpaceShipMovement>();
                if (movement)
                {
                    // Every entry boosts, but only the sound is rate-limited: two entries 0.3 s
                    // apart boost twice and play the sound once.
                    movement.ServerShipRaceBoost(speedMul, duration);
					
					if (Time.time - lastBoostSoundTime >= SpeedBoostSoundCooldown)
					{
						lastBoostSoundTime = Time.time;
						PlaySpeedBoostSound();
					}
                }
            }
        }
	}

	void ClientSpeedBoost(HawkNetReader reader, HawkRPCInfo info)
	{
		// The server already played the sound. On a client, PlaySpeedBoostSound plays locally and
		// skips the relay because the client is not the server.
		if (networkObject.IsServer())
			return;
		
		PlaySpeedBoostSound();
	}
}
