/*
 * Shared registry of asteroids added by Assign and removed by Unassign; GetAsteroids returns the
 * live list itself, so callers see later changes.
 */
using System.Collections.Generic;
using Unity.Collections;

[UnitySingleton(UnitySingletonAttribute.Type.AUTO_CREATE_NETWORKED)]
public class AsteroidDefenceAsteroidManager : UnitySingleton<AsteroidDefenceAsteroidManager>
{
	private List<AsteroidDefenceAsteroid> asteroids = new List<AsteroidDefenceAsteroid>();

	public void Assign(AsteroidDefenceAsteroid asteroid)
	{
		asteroids.Add(asteroid);
	}
	
	public void Unassign(AsteroidDefenceAsteroid asteroid)
	{
		// The last element fills the removed slot, so list order isn't kept.
		asteroids.RemoveSwapBack(asteroid);
	}

	public List<AsteroidDefenceAsteroid> GetAsteroids()
	{
		return asteroids;
	}
}
