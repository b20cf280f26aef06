/*
 * Takes control of a ship for a short time, flying it at full boost toward a point set through
 * SetOrigin. Enabling it turns off player input, locks child interactables and copies the latest
 * input. Start spawns a networked camera near the ship and fixes the facing toward the origin.
 * Each FixedUpdate drives server movement with that facing until three seconds have passed. Then
 * the component destroys itself, and OnDisable undoes everything and gives camera focus back to
 * the driver. SetOrigin has to be called before Start, because Start reads origin.
 */
using HawkNetworking;
using UnityEngine;

public class PlayerSpaceShipWorldBound : MonoBehaviour
{
	const string CameraLocation = "Space/Prefabs/Camera/SpaceWorldBoundCamera.prefab";


	//
	//	Components
	//
	///////////////////////////////////////////////////////////////////////////
	SpaceShipInput input;
	PlayerSpaceShipMovement movement;
	float timeSinceEnabled = 0.0f;
	Quaternion currentRotation;
	SpaceWorldBoundCamera cameraBehaviour;
	Quaternion targetRotation;
	Vector3 origin;


	//
	//	Monobehaviour
	//
	///////////////////////////////////////////////////////////////////////////
	private void Awake()
	{
		movement = GetComponent<PlayerSpaceShipMovement>();
	}

	private void Start()
	{
		// The direction from the ship toward origin; the final facing is built from it.
		Vector3 forward = -(transform.position - origin).normalized;
		float angle = Vector3.SignedAngle(-forward, transform.forward, transform.up);

		Vector3 newForward = Quaternion.AngleAxis(angle, transform.up) * transform.forward;
		Vector3 targetPosition = transform.position + newForward * movement.GetVehicleSpeed();
		// The spawn point goes one speed-length along newForward, then one speed-length back
		// toward the world origin. At speed 0 the camera spawns at the ship.
		targetPosition -= targetPosition.normalized * movement.GetVehicleSpeed();

		NetworkPrefab.SpawnNetworkPrefab(CameraLocation, (cameraBehaviour) =>
		{
			if (cameraBehaviour)
			{
				this.cameraBehaviour = cameraBehaviour as SpaceWorldBoundCamera;
				// The spawn completes later, so if this component was destroyed meanwhile, the new
				// camera is destroyed instead of being left behind.
				if (!this && cameraBehaviour)
				{
					cameraBehaviour.networkObject.Destroy();
					return;
				}
				PlayerVehicle vehicle = GetComponent<PlayerVehicle>();
				if (this.cameraBehaviour && vehicle)
				{
					this.cameraBehaviour.ServerSetTarget(vehicle, vehicle.GetDriverPlayerController());
				}
			}
		}, targetPosition, null, null, false, true, false, true);

		// The facing is fixed here with world up and is not changed later, so the ship keeps one
		// heading for the whole sequence.
		targetRotation = Quaternion.LookRotation(forward, Vector3.up);
		currentRotation = targetRotation;
	}

	private void OnEnable()
	{
		timeSinceEnabled = Time.time;
		movement.SetPlayerInputEnabled(false);

		PlayerVehicleInput<SpaceShipInput> shipInput = GetComponent<PlayerVehicleInput<SpaceShipInput>>();
		if (shipInput)
		{
			input = shipInput.GetLatestInput();
		}

		ActionEnterExitInteract[] interactables = GetComponentsInChildren<ActionEnterExitInteract>();
		foreach (ActionEnterExitInteract interactable in interactables)
		{
			interactable.SetLocked(true);
		}
	}

	void FixedUpdate()
	{
		if (movement)
		{
			Vector3 angle = currentRotation.eulerAngles;
			// The fixed rotation is fed in as camera angles, with roll passed separately as
			// angle.z.
			input.cameraX = angle.x;
			input.cameraY = angle.y;
			input.acceleration = 1.0f;
			input.bBoost = true;

			// The gear is forced up every step, so the ship cannot land while it is being pushed.
			movement.ServerSetGearsDown(false);
			movement.ServerSimulateMovement(input, true, false, angle.z);
		}

		const float TimeToDie = 3.0f;
		if (Time.time - timeSinceEnabled >= TimeToDie)
		{
			timeSinceEnabled = Time.time;
			// Destroys only this component, which runs OnDisable and hands control back.
			Destroy(this);
		}
	}

	private void OnDisable()
	{
		ActionEnterExitInteract[] interactables = GetComponentsInChildren<ActionEnterExitInteract>();
		foreach (ActionEnterExitInteract interactable in interactables)
		{
			interactable.SetLocked(false);
		}
		// Player input is turned back on only here, after the interactables are unlocked.
		movement.SetPlayerInputEnabled(true);

		if (cameraBehaviour)
		{
			cameraBehaviour.networkObject.Destroy();
		}

		PlayerVehicle vehicle = GetComponent<PlayerVehicle>();
		if (vehicle && vehicle.GetDriverPlayerController())
		{
			CameraFocus camFocus = vehicle.GetComponentInChildren<CameraFocus>();
			if (camFocus)
			{
				// Gives the driver's camera back to the vehicle's CameraFocus after the spawned
				// camera is removed.
				vehicle.GetDriverPlayerController().SetOwnerCameraFocus(camFocus, true);
			}
		}
	}

	public void SetOrigin(Vector3 origin)
	{
		this.origin = origin;
	}
}
