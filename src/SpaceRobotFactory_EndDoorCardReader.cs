/*
 * Opens a door once the matching card item is delivered into a trigger. The server watches the
 * delivery trigger, checks that the entering object's asset GUID equals the card prefab's, then
 * opens the automatic door and makes the card vanish. It then sends one RPC to everyone that shows
 * and hides the configured objects.
 */
using HawkNetworking;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Events;

internal class SpaceRobotFactory_EndDoorCardReader : HawkNetworkSubBehaviour
{
	private byte RPC_CLIENT_SET_ACTIVATED;

	[SerializeField]
	private AssetReference cardPrefab;

	[SerializeField]
	private ColliderTriggerEvent deliveryTrigger;

	[SerializeField]
	private GameObject[] showOnceActivated;

	[SerializeField]
	private GameObject[] hideOnceActivated;

	[SerializeField]
	private AutomaticDoor automaticDoor;

	private bool bActivated;

	public override void RegisterRPCs(HawkNetworkObject networkObject)
	{
		base.RegisterRPCs(networkObject);
		// Validated with the server mask, so the activation RPC is meant to come from the server.
		RPC_CLIENT_SET_ACTIVATED = networkObject.RegisterRPC(ClientSetActivated, RPCValidateMask.Server);
	}

	public override void NetworkStart(HawkNetworkObject networkObject)
	{
		base.NetworkStart(networkObject);
		deliveryTrigger.onTriggerEnter.AddListener(OnDeliveryTriggerEnter);
	}

	private void OnDeliveryTriggerEnter(ColliderTriggerEvent triggerEvent, Collider collider)
	{
		// Entries are ignored once the reader is activated, while there is no network object and
		// off the server, so only one card can ever trigger it.
		if (!bActivated && !(networkObject == null) && networkObject.IsServer())
		{
			DynamicObject dynamicObject = collider.GetComponentInParent<DynamicObject>();
			// The card is recognised by asset identity, by comparing the prefab reference's GUID
			// with the object's raw asset id, not by component type.
			if (dynamicObject && dynamicObject.gameObject.activeInHierarchy && cardPrefab != null && cardPrefab.AssetGUID == dynamicObject.GetAssetIdRaw())
			{
				// Set only on the server; clients never set this flag, they just run the visual
				// switch below.
				bActivated = true;
				if (automaticDoor)
				{
					automaticDoor.Set(b: true);
				}
				VanishComponent.VanishAndDestroy(dynamicObject.gameObject);
				networkObject.SendRPC(RPC_CLIENT_SET_ACTIVATED, true, RPCRecievers.All);
			}
		}
	}

	private void ClientSetActivated(HawkNetReader reader, HawkRPCInfo info)
	{
		// The RPC payload is not read; receiving the RPC always means activated.
		bool activated = true;
		foreach (GameObject gameObject in showOnceActivated)
		{
			gameObject.SetActive(activated);
		}
		foreach (GameObject gameObject in hideOnceActivated)
		{
			gameObject.SetActive(!activated);
		}
	}
}
