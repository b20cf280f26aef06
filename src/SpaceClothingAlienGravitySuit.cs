/*
 * Places gravity generators through custom bit 0. The local action sets the bit, and the server
 * reacts to the mask change by spawning a network prefab at the spawn transform. ClothingUpdate
 * clears the bit once spawnSeconds have passed, which shows the hint and the "available" objects
 * again. The prefab itself is tracked in spawnedDynamic. Objects reported through its BananaToPeel
 * event are tracked in spawned, capped at five, and each is destroyed after destroySeconds.
 * Removing the clothing destroys whatever both lists still hold.
 */
using System.Collections.Generic;
using HawkNetworking;
using UnityEngine;

internal class SpaceClothingAlienGravitySuit : ClothingCustom
{
	private const int MaxGravityGenerators = 5;

	[SerializeField]
	private UnityEngine.AddressableAssets.AssetReference gravityPrefab;

	[SerializeField]
	private Transform spawnTransform;

	[SerializeField]
	private float spawnSeconds = 5f;

	[SerializeField]
	private float destroySeconds = 8f;

	[SerializeField]
	private UnityEngine.Localization.LocalizedString placeGravityText;

	[SerializeField]
	private GameObject[] showWhenAvaliable;

	/// <summary>
	/// Time.time of the last place press, set locally in OnAction.
	/// </summary>
	private float timeSinceSpawned;

	/// <summary>
	/// Ensures a single spawn for each time the bit is set, even if mask updates repeat; it resets
	/// when the bit clears.
	/// </summary>
	private bool bHasSpawned;

	private List<HawkNetworkBehaviour> spawnedDynamic = new List<HawkNetworkBehaviour>();

	private List<HawkNetworkBehaviour> spawned = new List<HawkNetworkBehaviour>();

	protected override void ClothingUpdate(Rewired.Player player, bool bInputEnabled, bool bInEnteredAction)
	{
		if (IsReadyToPlace() && bInputEnabled && !bInEnteredAction && IsAllowedCustom())
		{
			SetInputHintVisible(bVisible: true);
		}
		else
		{
			SetInputHintVisible(bVisible: false);
		}
		// Cooldown: the bit stays set for spawnSeconds after the press, then clears so another
		// placement is possible.
		if (GetCustomBit(0))
		{
            if (Time.time - timeSinceSpawned > spawnSeconds)
            {
                SetCustomBit(0, bValue: false);
            }
        }
	}

	protected override void OnCustomMaskUpdated(byte customMask)
	{
		if (showWhenAvaliable != null)
		{
			// The "available" objects show only while the bit is clear.
			bool active = !GetCustomBit(0);
			foreach (GameObject availableObject in showWhenAvaliable)
			{
				availableObject.SetActive(active);
			}
		}
		// Only the server spawns; clients only update the visible objects.
		if (!IsServer())
		{
			return;
		}
		if (GetCustomBit(0))
		{
			if (!bHasSpawned)
			{
				bHasSpawned = true;
				if (spawnTransform && gravityPrefab != null && gravityPrefab.RuntimeKeyIsValid())
				{
					NetworkPrefab.SpawnNetworkPrefab(gravityPrefab, delegate (HawkNetworkBehaviour x)
					{
						if (x)
						{
							// Spawning completes through a callback, so if the suit was destroyed
							// or deactivated meanwhile, the new object is destroyed instead of
							// being kept.
							if (!this || !base.gameObject || !base.gameObject.activeInHierarchy)
							{
								x.networkObject.Destroy();
							}
							else
							{
								spawnedDynamic.Add(x);
								// The destroy callback removes the entry, so the list does not
								// hold dead objects.
								x.onDestroy.AddCallback(OnGravityGeneratorDynamicDestroyed);
								BananaToPeel component = x.GetComponent<BananaToPeel>();
								if (component)
								{
									component.onServerBananaPeelSpawned += OnServerBananaPeelSpawned;
								}
							}
						}
					}, spawnTransform.position, spawnTransform.rotation);
				}
			}
		}
		else
		{
			bHasSpawned = false;
		}
	}

	private void OnServerBananaPeelSpawned(HawkNetworkBehaviour networkBehaviour)
	{
		networkBehaviour.onDestroy.AddCallback(OnGravityGeneratorDestroyed);
		spawned.Add(networkBehaviour);
		// Example: the sixth tracked object makes the oldest vanish immediately and drops it,
		// leaving five.
		if (spawned.Count > MaxGravityGenerators)
		{
			HawkNetworkBehaviour hawkNetworkBehaviour = spawned[0];
			if (hawkNetworkBehaviour)
			{
				VanishComponent.VanishAndDestroy(hawkNetworkBehaviour.gameObject);
			}
			spawned.RemoveAt(0);
		}
		// Each object also vanishes on its own after destroySeconds.
		VanishComponent.VanishAndDestroy(networkBehaviour.gameObject, destroySeconds);
	}

	protected override void OnClothesReady(ClothingPiece clothingPiece, CharacterCustomize characterCustomize)
	{
		base.OnClothesReady(clothingPiece, characterCustomize);
		// The suit starts ready to place.
		SetCustomBit(0, bValue: false);
	}

	protected override void OnClothesDestroy(ClothingPiece clothingPiece, CharacterCustomize characterCustomize)
	{
		base.OnClothesDestroy(clothingPiece, characterCustomize);
		for (int i = spawnedDynamic.Count - 1; i >= 0; i--)
		{
			if (spawnedDynamic[i])
			{
				VanishComponent.VanishAndDestroy(spawnedDynamic[i].gameObject);
			}
		}
		spawnedDynamic.Clear();
		for (int i = spawned.Count - 1; i >= 0; i--)
		{
			if (spawned[i])
			{
				VanishComponent.VanishAndDestroy(spawned[i].gameObject);
			}
		}
		spawned.Clear();
		SetInputHintVisible(bVisible: false);
	}

	private void OnGravityGeneratorDynamicDestroyed(HawkNetworkBehaviour networkBehaviour)
	{
		spawnedDynamic.Remove(networkBehaviour);
	}

	private void OnGravityGeneratorDestroyed(HawkNetworkBehaviour networkBehaviour)
	{
		spawned.Remove(networkBehaviour);
	}

	private void SetInputHintVisible(bool bVisible)
	{
		if (playerController && playerController.IsLocal())
		{
			PlayerControllerInputHint playerControllerInputHint = playerController.GetPlayerControllerInputHint();
			if (playerControllerInputHint)
			{
				if (bVisible)
				{
					playerControllerInputHint.AddHint(this, GetInputHintActionIDStr(), placeGravityText.GetLocalizedString(), OnAction);
				}
				else
				{
					playerControllerInputHint.RemoveHint(this, GetInputHintActionIDStr());
				}
			}
		}
	}

	private void OnAction(InputHintData hintData, Rewired.Player player)
	{
		// Acts only on the frame the button goes down, not while it is held.
		if (player.GetButtonDown(GetInputHintActionID()))
		{
			ClientRequestPlace();
			timeSinceSpawned = Time.time;
		}
	}

	private void ClientRequestPlace()
	{
		// Presses during the cooldown are ignored.
		if (IsReadyToPlace())
		{
			SetCustomBit(0, bValue: true);
		}
	}

	private bool IsReadyToPlace()
	{
		return !GetCustomBit(0);
	}
}
