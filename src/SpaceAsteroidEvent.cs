/*
 * Runs asteroid spawning on the server only. After network start it stays enabled only when a
 * DayNightCycle instance exists and the object is the server. While enabled, it counts live
 * asteroid defence jobs through their static spawn and destroy events. Each frame with no such job
 * active, every configured event entry is asked to simulate against the current time of day. Gizmo
 * drawing is passed on to each entry.
 */
using HawkNetworking;
using System.Collections.Generic;
using UnityEngine;

class SpaceAsteroidEvent : HawkNetworkBehaviour
{
	[SerializeField] private SpaceAsteroidEventData[] eventDatas;

	private DayNightCycle dayNightCycle;
	private List<AsteroidDefenceJobMission> asteroidDefenceJobs = new List<AsteroidDefenceJobMission>();

	protected override void NetworkStart(HawkNetworkObject networkObject)
	{
		base.NetworkStart(networkObject);

		dayNightCycle = DayNightCycle.Instance;

		// Disabling here also runs OnDisable, so clients and scenes without a day-night cycle
		// never listen to job events.
		if (dayNightCycle == false || !networkObject.IsServer())
		{
			enabled = false;
		}
	}

	private void OnEnable()
	{
		AsteroidDefenceJobMission.onAsteroidDefenceJobSpawned += OnAsteroidDefenceJobSpawned;
		AsteroidDefenceJobMission.onAsteroidDefenceJobDestroyed += OnAsteroidDefenceJobDestroyed;
	}

	private void OnDisable()
	{
		AsteroidDefenceJobMission.onAsteroidDefenceJobSpawned -= OnAsteroidDefenceJobSpawned;
		AsteroidDefenceJobMission.onAsteroidDefenceJobDestroyed -= OnAsteroidDefenceJobDestroyed;
	}

	private void OnAsteroidDefenceJobSpawned(AsteroidDefenceJobMission jobMission)
	{
		asteroidDefenceJobs.Add(jobMission);
	}

	private void OnAsteroidDefenceJobDestroyed(AsteroidDefenceJobMission jobMission)
	{
		// RemoveSwapBack does not keep list order, which is fine because only the count is read.
		asteroidDefenceJobs.RemoveSwapBack(jobMission);
	}

	private void Update()
	{
		if (networkObject == null)
		{
			return;
		}

		if (networkObject.IsServer())
		{
			// Spawning pauses entirely while any defence job is active and resumes once the list
			// empties.
			if (asteroidDefenceJobs.Count == 0)
			{
				for (int i = 0; i < eventDatas.Length; i++)
				{
					// Indexing the array calls Simulate on the stored struct itself, so its timer
					// and cached direction persist between frames; a foreach would work on copies
					// and lose them.
					eventDatas[i].Simulate(dayNightCycle, this);
				}
			}
		}
	}

	private void OnDrawGizmosSelected()
	{
		foreach (SpaceAsteroidEventData eventData in eventDatas)
		{
			eventData.DrawGizmos();
		}
	}
}
