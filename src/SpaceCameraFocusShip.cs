using UnityEngine;

/// <summary>
/// Chase camera that orbits the ship. While warping it widens the FOV to 140 and locks to the
/// ship's heading; when idle it swings back behind the ship.
/// </summary>
public class SpaceCameraFocusShip : CameraFocus
{
	[SerializeField]
	private float defaultDistance = 10f;

	[SerializeField]
	private float defaultTargetHeight = 2f;

	private const float WarpCameraFOVSeconds = 1f;

	private const float WarpCameraFOV = 140f;

	private const float XRotationClamp = 85f;

	private const float SmoothTime = 0.125f;

	private const float Lerp = 10f;

	private const float FocusVehicleRotationAxisLerp = 20f;

	private const float FocusVehicleRotationTime = 2f;

	private const float FocusVehicleRotationVelocityTime = 1f;

	[SerializeField]
	private bool bCameraSmoothOnSet;

	[SerializeField]
	private bool bCameraLockSystem = true;

	[SerializeField]
	private bool bCameraForwardOnSet = true;

	private float distance;

	private Vector3 rotationEulers;

	private Quaternion currentRotVelocity;

	private float timeSinceMoved;

	private float timeSinceMouseDeltaMoved;

	private float time;

	private const float InitialTimeOverride = 0.1f;

	private HawkTransformSync transformSync;

	private Vector3 previousPosition;

	private int rewired_LookLeft;

	private int rewired_LookRight;

	private PlayerSpaceShipWarp warp;

	protected override void Awake()
	{
		base.Awake();
		distance = defaultDistance;
		rewired_LookLeft = Rewired.ReInput.mapping.GetActionId("VehicleLookLeft");
		rewired_LookRight = Rewired.ReInput.mapping.GetActionId("VehicleLookRight");
		warp = GetComponentInParent<PlayerSpaceShipWarp>();
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
	}

	public override void OnFocus(GameplayCamera camera)
	{
		base.OnFocus(camera);
		if (bCameraForwardOnSet)
		{
			SetToForward();
		}
		if (bCameraSmoothOnSet && gameplayCamera)
		{
			gameplayCamera.transform.SetPositionAndRotation(base.transform.position, base.transform.rotation);
		}
		transformSync = base.gameObject.GetComponentElseParent<HawkTransformSync>();
		time = Time.time;
	}

	public override void OnUnfocus(GameplayCamera gameplayCamera)
	{
		base.OnUnfocus(gameplayCamera);
		gameplayCamera.UnlockFOV(this);
	}

	public override void UpdateCamera(GameplayCamera camera)
	{
		// Until the first sync has arrived, updates are skipped, but only for 0.1 s after focus.
		// After that the camera runs anyway.
		if (!transformSync || (!transformSync.HasRecievedInitialWithDelay() && Time.time - time <= 0.1f))
		{
			return;
		}
		float num = 10f;
		bool flag = false;
		if (warp)
		{
			float num2 = camera.GetSaveFOV();
			flag = warp.IsWarping();
			// Fraction of the 1-second FOV transition. For example, 0.5 s after the warp state
			// changed this gives 0.5. LerpAngle clamps values above 1.
			float num3 = (Time.time - warp.GetTimeSinceWarpChanged()) / 1f;
			if (flag)
			{
				num2 = Mathf.LerpAngle(num2, 140f, num3);
				// Follows position five times faster during warp so the camera keeps up with the
				// ship.
				num = 50f;
				camera.SetFOV(num2, bFromGame: true, bSkipTransition: false, bSkipDirty: true);
			}
			else
			{
				num2 = Mathf.LerpAngle(140f, camera.GetSaveFOV(), num3);
				// Once the transition has finished, the FOV is left alone so the player's own
				// setting applies.
				if (num3 <= 1f)
				{
					camera.SetFOV(num2, bFromGame: true, bSkipTransition: false, bSkipDirty: true);
				}
			}
		}
		float axisDeltaX = camera.GetAxisDeltaX();
		float axisDeltaY = camera.GetAxisDeltaY();
		float num4 = axisDeltaX * rotationSpeed;
		float num5 = axisDeltaY * rotationSpeed;
		bool button = camera.GetButton(rewired_LookLeft);
		bool button2 = camera.GetButton(rewired_LookRight);
		Vector3 position = transformSync.transform.position;
		if (Mathf.Abs(num5) > 0.05f || Mathf.Abs(num4) >= 0.05f)
		{
			timeSinceMouseDeltaMoved = Time.time;
		}
		Vector3 vector = position - previousPosition;
		// Counts as moving only above 0.1 units per frame and not mostly backwards. A dot above
		// -0.7 excludes roughly the rear 90 degrees.
		if (vector.magnitude > 0.1f && Vector3.Dot(transformSync.transform.forward, vector.normalized) > -0.7f)
		{
			timeSinceMoved = Time.time;
			// Moving clears the mouse timer, so only the 1-second stop wait gates recentring.
			timeSinceMouseDeltaMoved = 0f;
		}
		previousPosition = position;
		if (Time.time - timeSinceMoved >= 1f && Time.time - timeSinceMouseDeltaMoved >= 2f && bCameraLockSystem)
		{
			// Recentres only after 1 s without movement and 2 s without mouse input.
			rotationEulers.y = Mathf.LerpAngle(rotationEulers.y, base.transform.rotation.eulerAngles.y, Time.deltaTime * 20f);
		}
		else
		{
			rotationEulers.y += num4;
		}
		// Pitch stays within ±85 so the camera never passes straight overhead and flips.
		rotationEulers.x = Mathf.Clamp(rotationEulers.x - num5, -85f, 85f);
		rotationEulers.y = HawkMathUtils.Clamp0360(rotationEulers.y);
		float x = rotationEulers.x;
		if (button || button2)
		{
			// Holding either look button snaps the yaw to the ship's heading. This overrides the
			// auto-lock and mouse result above.
			rotationEulers.y = base.transform.rotation.eulerAngles.y;
		}
		Vector3 vector2 = base.transform.position + Vector3.up * defaultTargetHeight;
		Vector3 vector3 = Vector3.forward * distance;
		Vector3 cameraPosition;
		if (flag)
		{
			// During warp the ship's own pitch and yaw are used and player input is ignored.
			Quaternion quaternion = Quaternion.AngleAxis(base.transform.rotation.eulerAngles.x, Vector3.right);
			Quaternion quaternion2 = Quaternion.AngleAxis(base.transform.rotation.eulerAngles.y, Vector3.up);
			cameraPosition = vector2 - quaternion2 * (quaternion * vector3);
		}
		else if (button && button2)
		{
			// Both buttons held looks back from the front at 1.5 times the distance.
			Quaternion quaternion3 = Quaternion.AngleAxis(x, Vector3.right);
			Quaternion quaternion4 = Quaternion.AngleAxis(rotationEulers.y + 180f, Vector3.up);
			cameraPosition = vector2 - quaternion4 * (quaternion3 * (vector3 * 1.5f));
		}
		else if (button)
		{
			// A single button swings the offset 90 degrees to that side around the ship's up axis.
			Quaternion quaternion5 = Quaternion.AngleAxis(x, Vector3.right);
			Quaternion quaternion6 = Quaternion.AngleAxis(rotationEulers.y, Vector3.up);
			Quaternion quaternion7 = Quaternion.AngleAxis(-90f, base.transform.up);
			cameraPosition = vector2 - quaternion6 * (quaternion5 * (quaternion7 * -vector3));
		}
		else if (button2)
		{
			Quaternion quaternion8 = Quaternion.AngleAxis(x, Vector3.right);
			Quaternion quaternion9 = Quaternion.AngleAxis(rotationEulers.y, Vector3.up);
			Quaternion quaternion10 = Quaternion.AngleAxis(90f, base.transform.up);
			cameraPosition = vector2 - quaternion9 * (quaternion8 * (quaternion10 * -vector3));
		}
		else
		{
			Quaternion quaternion11 = Quaternion.AngleAxis(x, Vector3.right);
			Quaternion quaternion12 = Quaternion.AngleAxis(rotationEulers.y, Vector3.up);
			cameraPosition = vector2 - quaternion12 * (quaternion11 * vector3);
		}
		Quaternion quaternion13 = Quaternion.LookRotation(vector2 - cameraPosition, Vector3.up);
		float targetDistance;
		// distance is changed after cameraPosition was built, so the change shows on the next
		// frame.
		if (HandleCollision(camera, vector2, out targetDistance, ref cameraPosition))
		{
			// Pulled in no closer than 1 and no further than the default.
			float num6 = Mathf.Clamp(targetDistance, 1f, defaultDistance);
			distance = Mathf.Lerp(distance, num6, Time.deltaTime * 10f);
		}
		else
		{
			distance = Mathf.MoveTowards(distance, defaultDistance, Time.deltaTime * 10f);
		}
		camera.transform.position = Vector3.Lerp(camera.transform.position, cameraPosition, num * Time.deltaTime);
		camera.transform.rotation = camera.transform.rotation.SmoothDamp(quaternion13, ref currentRotVelocity, 0.125f, Time.deltaTime);
	}

	public void SetUseLockSystem(bool bCameraLockSystem)
	{
		this.bCameraLockSystem = bCameraLockSystem;
	}

	public override bool IsFOVChangeAllowed()
	{
		if (warp)
		{
			// Blocked for 1.1 s after any warp change, just past the 1 s transition, and for the
			// whole warp.
			if (Time.time - warp.GetTimeSinceWarpChanged() < 1.1f)
			{
				return false;
			}
			if (warp.IsWarping())
			{
				return false;
			}
		}
		return true;
	}

	public void SetToForward()
	{
		// Starts pitched 20 degrees down, behind the ship.
		rotationEulers.x = 20f;
		rotationEulers.y = base.transform.rotation.eulerAngles.y;
	}

	public Vector3 GetRotationEulers()
	{
		return rotationEulers;
	}

	public void SetRotationEulers(Vector3 rotationEulers)
	{
		this.rotationEulers = rotationEulers;
	}
}
