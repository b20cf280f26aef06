/*
 * Turns boost input into a forward teleport run on the server. ServerSimulateMovement detects each
 * new boost, and ServerTeleportShip checks the destination and the path, then moves the ship and
 * the ragdolls of everyone aboard. It then sends ClientTeleportShip to all peers to play a success
 * or failure sound. The base movement runs after the teleport in the same step.
 */
using FMODUnity;
using HawkNetworking;
using UnityEngine;

internal class CrystalShipMovement : PlayerSpaceShipMovement
{
	[SerializeField]
	private float teleportDistance = 100;

	[Header("Crystal Settings")]
	[SerializeField]
	private GrabStat grabStat;

	[SerializeField]
	[EventRef]
	private string teleportSuccessfulOneshot;

	[SerializeField]
	[EventRef]
	private string teleportFailedOneshot;

	/// <summary>
	/// Latch so that holding boost teleports only once; it clears only after the boost input is
	/// released and the vehicle stops boosting.
	/// </summary>
	private bool bBoostingPreviousFrame;

	private byte RPC_CLIENT_TELEPORT_SHIP;

	public override void RegisterRPCs(HawkNetworkObject networkObject)
	{
		base.RegisterRPCs(networkObject);

		RPC_CLIENT_TELEPORT_SHIP = networkObject.RegisterRPC(ClientTeleportShip, RPCValidateMask.NONE);
	}

	internal override void ServerSimulateMovement(SpaceShipInput input, bool bInputEnabled,
		bool bOnlySimulateRotationWhenInputDisabled = false, float? eulerZTargetOverride = null)
	{
		if (input.bBoost)
		{
			if (IsBoosting() && bBoostingPreviousFrame == false)
			{
				bBoostingPreviousFrame = true;
				ServerTeleportShip();
			}
		}
		else if (GetVehicleUpdateInfo().bBoosting == false)
		{
			bBoostingPreviousFrame = false;
		}

		base.ServerSimulateMovement(input, bInputEnabled, bOnlySimulateRotationWhenInputDisabled, eulerZTargetOverride);
	}
	
	private void ServerTeleportShip()
	{
		if (networkObject == null || networkObject.IsServer() == false)
		{
			return;
		}

		// Grabs are released before the checks, so even a failed jump drops them.
		if (grabStat)
		{
			grabStat.ForceUngrabAll();
		}
		

		int layerMask = LayerMask.GetMask("Default", "Vehicle", "World", "DynamicObject", "Building", "WorldLarge", "Ragdoll", "Terrain", "CameraCollide");

		bool bCanTeleport = shipWarp.IsWarping() == false;

		// The jump is blocked if any collider on these layers, triggers aside, overlaps a sphere
		// of the vehicle's optimization radius at the destination.
		if (bCanTeleport && Physics.CheckSphere(transform.position + transform.forward * teleportDistance,
			    playerVehicle.GetOptimizationRadius(), layerMask, QueryTriggerInteraction.Ignore))
		{
			bCanTeleport = false;
		}
		
		if (bCanTeleport)
		{
			// The path check uses only static layers: a wall within teleportDistance blocks the
			// jump, but a vehicle or ragdoll in between does not.
			layerMask = LayerMask.GetMask("Default", "World", "Building", "WorldLarge", "Terrain", "CameraCollide");
			RaycastHit[] raycastHits = Physics.RaycastAll(transform.position, transform.forward,
				teleportDistance, layerMask, QueryTriggerInteraction.Ignore);
			if (raycastHits is {Length: > 0})
			{
				bCanTeleport = false;
			}
		}

		Vector3 previousPosition = transform.position;
		if (bCanTeleport)
		{
			Matrix4x4 previousWorldToLocal = transform.worldToLocalMatrix;
			
			// MovePosition applies on the next physics step, so the transform is also set
			// directly; both lines give the same target because the transform has not moved yet.
			rigidbody.MovePosition(transform.position + transform.forward * teleportDistance);
			rigidbody.transform.position = transform.position + transform.forward * teleportDistance;
			
			// Manually teleport the ship and all characters within it.
			ActionEnterExitInteract actionEnterExitInteract = GetComponent<ActionEnterExitInteract>();
			if (actionEnterExitInteract)
			{
				foreach (PlayerControllerMessage playerControllerMessage in
				         actionEnterExitInteract.GetVehicleInfo().GetControllersInVehicle())
				{
					PlayerCharacter playerCharacter = playerControllerMessage.GetPlayerCharacter();
					if (playerCharacter)
					{
						foreach (RagdollPart ragdollPart in playerCharacter.GetPlayerBody().GetRagdollParts())
						{
							Rigidbody rb = ragdollPart.GetRigidbody();
							// Going from the old local space back to the new world space keeps
							// each part's offset, e.g. a part 2 units behind the ship stays 2
							// units behind it.
							Vector3 vPoint = previousWorldToLocal.MultiplyPoint(rb.position);
							Vector3 nextWorldPos = transform.localToWorldMatrix.MultiplyPoint(vPoint);
							rb.MovePosition(nextWorldPos);    // Move ragdoll with ship so they dont get jolted
							rb.transform.position = nextWorldPos;
						}
					}
				}
			}
			
			// Pushes the transform writes into physics so that later queries in this step see
			// them.
			Physics.SyncTransforms();
		}
		Vector3 nextPosition = transform.position;

		if (bCanTeleport)
		{
			// Success sends the old position first (sound left behind) and then the new one (sound
			// attached to the ship); the argument order matches the reads in ClientTeleportShip.
			networkObject.SendRPC(RPC_CLIENT_TELEPORT_SHIP, RPCRecievers.All, previousPosition, false, true);
			networkObject.SendRPC(RPC_CLIENT_TELEPORT_SHIP, RPCRecievers.All, nextPosition, true, true);
		}
		else
		{
			networkObject.SendRPC(RPC_CLIENT_TELEPORT_SHIP, RPCRecievers.All, nextPosition, true, false);
		}
	}

	private void ClientTeleportShip(HawkNetReader reader, HawkRPCInfo info)
	{
		Vector3 position = reader.ReadVector3();
		bool bNewPosition = reader.ReadBoolean();
		bool bSuccess = reader.ReadBoolean();

		// An empty event path plays nothing for that outcome.
		if (bSuccess)
		{
			if (string.IsNullOrEmpty(teleportSuccessfulOneshot) == false)
			{
				if (bNewPosition)
				{
					RuntimeManager.PlayOneShotAttached(teleportSuccessfulOneshot, gameObject);
				}
				else
				{
					RuntimeManager.PlayOneShot(teleportSuccessfulOneshot, position);
				}
			}
		}
		else if (string.IsNullOrEmpty(teleportFailedOneshot) == false)
		{
			if (bNewPosition)
			{
				RuntimeManager.PlayOneShotAttached(teleportFailedOneshot, gameObject);
			}
			else
			{
				RuntimeManager.PlayOneShot(teleportFailedOneshot, position);
			}
		}
	}
	
	public override bool IsAllowedToUseHoldingAccelerationBoost()
	{
		return false;
	}

	private void OnDrawGizmosSelected()
	{
		Gizmos.color = Color.white;
		Gizmos.DrawLine(transform.position, transform.position + transform.forward * teleportDistance);
	}
}
