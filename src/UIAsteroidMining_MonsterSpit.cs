/*
 * On Awake, this canvas scatters random spit prefabs over some spawn points. It destroys itself
 * through AddressablesHelper after destroySeconds or when its assigned player respawns. OnDestroy
 * removes the spawn subscription.
 */
using System;
using UnityEngine;

public class UIAsteroidMining_MonsterSpit : UIPlayerBasedCanvas
{
	[SerializeField]
	private UnityEngine.Transform[] potentialSpawns;

	[SerializeField]
	private GameObject[] prefabs;

	[SerializeField]
	private float destroySeconds = 10f;

	/// <summary>
	/// Despite the name, this holds the Time.time reading at Awake, not an elapsed time.
	/// </summary>
	private float timeSinceAwake;

	public override void AssignPlayerController(PlayerController playerController)
	{
		base.AssignPlayerController(playerController);
		if (playerController)
		{
			playerController.onPlayerSpawned += new Action<PlayerController, PlayerCharacter>(OnPlayerSpawned);
		}
	}

	private void OnPlayerSpawned(PlayerController controller, PlayerCharacter character)
	{
		AddressablesHelper.DestroyRelease(base.gameObject);
	}

	protected override void Awake()
	{
        base.Awake();
        timeSinceAwake = Time.time;
		if (potentialSpawns != null && prefabs != null && prefabs.Length != 0)
		{
			foreach (UnityEngine.Transform spawn in potentialSpawns)
			{
				// Random.value lies in [0, 1], so each spawn point gets a splat with roughly even
				// odds, independently of the others.
				if (UnityEngine.Random.value > 0.5f)
				{
					// The int overload excludes the upper bound, giving an index from 0 to Length
					// - 1.
					int index = UnityEngine.Random.Range(0, prefabs.Length);
					GameObject prefab = prefabs[index];
					if (prefab)
					{
						GameObject instance = UnityEngine.Object.Instantiate(prefab, spawn, worldPositionStays: false);
						// Each splat sits at its spawn point's origin with a random spin around z.
						instance.transform.localPosition = Vector3.zero;
						instance.transform.localEulerAngles = new Vector3(0f, 0f, UnityEngine.Random.value * 360f);
					}
				}
			}
		}
	}

	private void Update()
	{
		if (Time.time - timeSinceAwake > destroySeconds)
		{
			AddressablesHelper.DestroyRelease(base.gameObject);
            // Restarting the timer stops the destroy call from repeating on every frame while
            // destruction is pending.
            timeSinceAwake = Time.time;
        }
    }

	private void OnDestroy()
	{
		if (playerController)
		{
			playerController.onPlayerSpawned -= new Action<PlayerController, PlayerCharacter>(OnPlayerSpawned);
		}
	}
}
