/*
 * Teleports items that enter this trigger by destroying them and spawning a fresh networked copy
 * at a target. The copy is spawned once a scene object with a configured GUID exists, and it is
 * given an initial push.
 */
using System;
using System.Collections;
using HawkNetworking;
using UnityEngine;
using UnityEngine.AddressableAssets;

public class SpaceRobotFactory_ItemTeleport : MonoBehaviour
{
	[SerializeField]
	private Transform teleportTo;

	[SerializeField]
	private Vector3 relativeForce;

	[SerializeField]
	private ForceMode forceMode;

	[SerializeField]
	private string waitTillSceneLoadedGuid;

	private void OnTriggerEnter(Collider other)
	{
		DynamicObject dynamicObject = other.GetComponentInParent<DynamicObject>();
		if (dynamicObject && dynamicObject.gameObject.activeInHierarchy && teleportTo)
		{
			// Hands are released first, then the network object is destroyed and the object
			// hidden, so no player keeps holding a vanished item.
			dynamicObject.ForceUngrabAll();
			dynamicObject.networkObject.Destroy();
			dynamicObject.gameObject.SetActive(value: false);
			// The asset id is read here, while the object is still referenced, and is used to
			// spawn the replacement.
			StartCoroutine(WaitTillSceneLoaded(dynamicObject.GetAssetId()));
		}
	}

	private IEnumerator WaitTillSceneLoaded(Guid prefabGUID)
	{
		// If the configured GUID string does not parse, the item is removed and never respawned.
		if (!Guid.TryParse(waitTillSceneLoadedGuid, out var guid))
		{
			yield break;
		}
		// Blocks until some component with that GUID is registered, meaning the target scene
		// content is loaded.
		yield return new WaitUntil(() => UnitySingleton<GUIDComponentManager>.Instance.GetFirstGUIDComponent(guid));
		AssetReference assetReference = HawkNetworkManager.DefaultInstance.GetNetworkPrefab(prefabGUID) as AssetReference;
		if (assetReference == null || !assetReference.RuntimeKeyIsValid())
		{
			yield break;
		}
		NetworkPrefab.SpawnNetworkPrefab(assetReference, delegate(HawkNetworkBehaviour x)
		{
			DynamicObject dynamicObject = x as DynamicObject;
			if (dynamicObject)
			{
				// relativeForce is given in teleportTo's local space; TransformVector turns it
				// into world space before it is applied.
				dynamicObject.GetRigidbody().AddForce(teleportTo.TransformVector(relativeForce), forceMode);
			}
		}, teleportTo.position, teleportTo.rotation, null, bSpawnNetworked: true, bMapOnly: false, bForceSpawn: false, bRequireNetworkContext: true);
	}
}
