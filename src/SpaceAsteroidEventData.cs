/*
 * Holds one time-of-day spawn window as a serializable struct. While the day-night clock lies
 * between fromTime and toTime, it picks one travel direction for the window. At random intervals
 * it then spawns a random asteroid prefab over the network at a random point around spawnOrigin,
 * moving in that direction. Leaving the window clears the cached direction, so the next window
 * picks a new one.
 */
using HawkNetworking;
using System;
using UnityEngine;
using UnityEngine.AddressableAssets;

[Serializable]
struct SpaceAsteroidEventData
{
	[SerializeField] [DayNightCycleTime] private float fromTime;
	[SerializeField] [DayNightCycleTime] private float toTime;
	[SerializeField] private Transform spawnOrigin;
	[SerializeField] private float spawnAsteroidRadiusMin;
	[SerializeField] private float spawnAsteroidRadiusMax;
	[SerializeField] private float attackRadiusMin;
	[SerializeField] private float attackRadiusMax;
	[SerializeField] private float spawnAngleMin;
	[SerializeField] private float spawnAngleMax;
	[SerializeField] private AssetReference[] asteroidPrefabs;
	[SerializeField] private float spawnSecondsMin;
	[SerializeField] private float spawnSecondsMax;
	private float timeTillNextSpawn;
	
	/// <summary>
	/// Set once per active window and cleared when the clock leaves the window.
	/// </summary>
	private bool bCalculatedVelocityVector;
	private Vector3 velocityVector;

	public void Simulate(DayNightCycle dayNightCycle, HawkNetworkBehaviour spawner)
	{
		if (dayNightCycle.IsBetweenTwoTime(fromTime, toTime))
		{
			if (bCalculatedVelocityVector == false)
			{
				float radius = attackRadiusMin;
				// Takes a point offset from spawnOrigin by attackRadiusMin on every axis plus a
				// random jitter up to the radius span, then negates and normalises it. With
				// spawnOrigin at zero, both radii 10 and zero jitter, the point is (10,10,10) and
				// the direction about (-0.577,-0.577,-0.577), toward the world origin.
				velocityVector = spawnOrigin.position + (Vector3.one * radius + UnityEngine.Random.insideUnitSphere * (attackRadiusMax - radius));
				velocityVector = -velocityVector;
				velocityVector.Normalize();

				bCalculatedVelocityVector = true;
			}

			// timeTillNextSpawn starts at 0 and is not reset between windows, so the first call in
			// a window spawns at once if the last deadline has passed.
			if (Time.time > timeTillNextSpawn)
			{
				// With spawnSecondsMin 5, spawnSecondsMax 10 and Time.time 100, the next spawn
				// falls between 105 and 110.
				timeTillNextSpawn = Time.time + UnityEngine.Random.Range(spawnSecondsMin, spawnSecondsMax);

				Spawn(spawner);
			}
		}
		else
		{
			bCalculatedVelocityVector = false;
		}
	}

	private void Spawn(HawkNetworkBehaviour spawner)
	{
		if (asteroidPrefabs == null || asteroidPrefabs.Length == 0)
			return;

		// The integer Random.Range excludes its upper bound, so any index from 0 to Length-1 can
		// be picked.
		AssetReference assetReference = asteroidPrefabs[UnityEngine.Random.Range(0, asteroidPrefabs.Length)];

		if (assetReference != null)
		{
			Vector3 spawnPoint = GetRndSpawnPoint();
			// A lambda inside a struct cannot capture this, so the direction is copied to a local
			// for the spawn callback.
			Vector3 velocityVectorCache = velocityVector;

			NetworkPrefab.SpawnNetworkPrefab(assetReference, (networkBehaviour) => 
			{
				if (networkBehaviour)
				{
					AsteroidDefenceAsteroid asteroid = networkBehaviour.GetComponent<AsteroidDefenceAsteroid>();

					if (asteroid)
					{
						AsteroidDefenceAsteroidSync sync = new AsteroidDefenceAsteroidSync();
						sync.position = spawnPoint;
						sync.velocity = velocityVectorCache;
						asteroid.ServerSetData(Vector3.zero, sync, spawner);
					}

					// The spawned object gets a 90 destroy delay whether or not it carries an
					// asteroid component.
					const float serverDie = 90f;
					networkBehaviour.networkObject.Destroy(serverDie);
				}
			}, spawnPoint, Quaternion.identity);
		}
	}

	private Vector3 GetRndSpawnPoint()
	{
		// The radius falls between spawnAsteroidRadiusMin and spawnAsteroidRadiusMax and the angle
		// between spawnAngleMin and spawnAngleMax; the other arguments are fixed constants.
		return HawkMathUtils.GetRandomPointInsideTwoSphereArc(spawnOrigin.position, spawnAsteroidRadiusMin, spawnAsteroidRadiusMax, 0f, spawnAngleMin, spawnAngleMax, -45f, -20f);
	}

	/// <summary>
	/// Shows the outer spawn sphere in green and the inner one in yellow. Blue lines mark the two
	/// spawn angles as rotations of forward about the up axis, and red spheres mark both attack
	/// radii.
	/// </summary>
	public void DrawGizmos()
	{
		if (spawnOrigin)
		{
			Gizmos.color = Color.green;
			Gizmos.DrawWireSphere(spawnOrigin.position, spawnAsteroidRadiusMax);

			Gizmos.color = Color.blue;
			Gizmos.DrawLine(spawnOrigin.position, spawnOrigin.position + (Quaternion.AngleAxis(spawnAngleMin, Vector3.up) * Vector3.forward * spawnAsteroidRadiusMax));
			Gizmos.DrawLine(spawnOrigin.position, spawnOrigin.position + (Quaternion.AngleAxis(spawnAngleMax, Vector3.up) * Vector3.forward * spawnAsteroidRadiusMax));

			Gizmos.color = Color.yellow;
			Gizmos.DrawWireSphere(spawnOrigin.position, spawnAsteroidRadiusMin);

			Gizmos.color = Color.red;
			Gizmos.DrawWireSphere(spawnOrigin.position, attackRadiusMin);
			Gizmos.DrawWireSphere(spawnOrigin.position, attackRadiusMax);
		}
	}
}
