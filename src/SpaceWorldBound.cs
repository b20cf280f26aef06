/*
 * Boundary of the space play area. Solid contacts destroy networked dynamic objects and vehicles,
 * and make a player character request a respawn. Trigger entries give a driven spaceship a
 * PlayerSpaceShipWorldBound component set to the origin, and destroy other vehicles. A 0.2 second
 * guard skips the same ship on repeated trigger entries.
 */
using HawkNetworking;
using UnityEngine;

public class SpaceWorldBound : MonoBehaviour
{
	[SerializeField]
	private Transform originTransform;
	private PlayerSpaceShip previousShip;
	private float timeSincePreviousShip;

	private void OnCollisionEnter(Collision collision)
	{
		// Contacts from trigger colliders are ignored here.
		if (collision.collider.isTrigger) return;

		HawkNetworkBehaviour networkBehaviour = collision.collider.GetComponentInParent<HawkNetworkBehaviour>();
		if (networkBehaviour)
		{
			if (networkBehaviour is DynamicObject dynamicObject)
			{
				dynamicObject.networkObject.Destroy();
			}
			else if (networkBehaviour is PlayerCharacter playerCharacter)
			{
				PlayerController playerController = playerCharacter.GetPlayerController();
				if (playerController)
				{
					playerController.ClientRequestRespawn();
				}
			}
			else if (networkBehaviour is PlayerVehicle playerVehicle)
			{
				playerVehicle.networkObject.Destroy();
			}
		}
	}
	
	private void OnTriggerEnter(Collider other)
	{
		HawkNetworkBehaviour networkBehaviour = other.GetComponentInParent<HawkNetworkBehaviour>();
		if (networkBehaviour is PlayerSpaceShip playerSpaceShip)
		{
			// The same ship is skipped if it re-enters within 0.2 seconds, and ships without a
			// driver are ignored.
			if (playerSpaceShip && (previousShip != playerSpaceShip || Time.time - timeSincePreviousShip >= 0.2f) && playerSpaceShip.GetDriverPlayerController())
			{
				timeSincePreviousShip = Time.time;
				previousShip = playerSpaceShip;
				// An existing component means the ship is already being handled, so a second one
				// isn't added, though the timestamp is still refreshed.
				if (playerSpaceShip.GetComponent<PlayerSpaceShipWorldBound>())
				{
					return;
				}

				PlayerSpaceShipWorldBound playerSpaceShipWorldBound = playerSpaceShip.gameObject.AddComponent<PlayerSpaceShipWorldBound>();
				if (playerSpaceShipWorldBound && originTransform)
				{
					playerSpaceShipWorldBound.SetOrigin(originTransform.position);
				}
			}
		}
		else if (networkBehaviour is PlayerVehicle playerVehicle)
		{
			// A vehicle without a network object is left alone.
			if (playerVehicle.networkObject != null)
			{
				playerVehicle.networkObject.Destroy();
			}
		}
	}
}
