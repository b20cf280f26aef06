/*
 * Runs a third-person orbit camera around a ship. Each frame, UpdateCamera reads look input and
 * the synced ship position and updates the pitch and yaw angles. It then places the camera for
 * normal, warp, look-back or side views, shortens the orbit distance when HandleCollision reports
 * a hit, and smooths the camera toward the result. OnFocus must run first, since it seeds the
 * angles, caches the transform sync and stamps the focus time. While warping, the field of view
 * widens and IsFOVChangeAllowed blocks other FOV changes.
 */
using UnityEngine;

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

	/// <summary>
	/// Current orbit distance: it shrinks when the camera collides and returns to defaultDistance
	/// otherwise, and each frame's offset is built from it.
	/// </summary>
	private float distance;

	/// <summary>
	/// x is pitch, clamped to ±85 degrees; y is yaw, wrapped into 0–360.
	/// </summary>
	private Vector3 rotationEulers;

	/// <summary>
	/// Velocity state carried between frames by the rotation SmoothDamp.
	/// </summary>
	private Quaternion currentRotVelocity;

	/// <summary>
	/// Holds the Time.time stamp of the last forward movement, not a duration.
	/// </summary>
	private float timeSinceMoved;

	/// <summary>
	/// Time.time stamp of the last look input; ship movement resets it to 0, so the input-idle
	/// check passes at once.
	/// </summary>
	private float timeSinceMouseDeltaMoved;

	/// <summary>
	/// Time.time when focus began, used for the short grace window before the initial sync arrives.
	/// </summary>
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
		// Waits until the sync component exists and either the initial sync has arrived or more
		// than 0.1 s has passed since focus.
		if (!transformSync || (!transformSync.HasRecievedInitialWithDelay() && Time.time - time <= InitialTimeOverride))
		{
			return;
		}
		float followSpeed = 10f;
		bool bWarping = false;
		if (warp)
		{
			float fov = camera.GetSaveFOV();
			bWarping = warp.IsWarping();
			// Example: 0.5 s after warp toggles, fovBlend is 0.5, so the FOV sits halfway between
			// the saved FOV and 140; values above 1 clamp.
			float fovBlend = (Time.time - warp.GetTimeSinceWarpChanged()) / WarpCameraFOVSeconds;
			if (bWarping)
			{
				fov = Mathf.LerpAngle(fov, WarpCameraFOV, fovBlend);
				followSpeed = 50f;
				camera.SetFOV(fov, bFromGame: true, bSkipTransition: false, bSkipDirty: true);
			}
			else
			{
				fov = Mathf.LerpAngle(WarpCameraFOV, camera.GetSaveFOV(), fovBlend);
				// Once the one-second return blend ends, the camera stops writing the FOV each
				// frame.
				if (fovBlend <= 1f)
				{
					camera.SetFOV(fov, bFromGame: true, bSkipTransition: false, bSkipDirty: true);
				}
			}
		}
		float axisDeltaX = camera.GetAxisDeltaX();
		float axisDeltaY = camera.GetAxisDeltaY();
		float yawDelta = axisDeltaX * rotationSpeed;
		float pitchDelta = axisDeltaY * rotationSpeed;
		bool bLookLeft = camera.GetButton(rewired_LookLeft);
		bool bLookRight = camera.GetButton(rewired_LookRight);
		Vector3 position = transformSync.transform.position;
		if (Mathf.Abs(pitchDelta) > 0.05f || Mathf.Abs(yawDelta) >= 0.05f)
		{
			timeSinceMouseDeltaMoved = Time.time;
		}
		Vector3 movement = position - previousPosition;
		// Movement counts only beyond 0.1 units per frame and unless it points mostly backward
		// (cosine to forward at or below -0.7, about 134 degrees or more).
		if (movement.magnitude > 0.1f && Vector3.Dot(transformSync.transform.forward, movement.normalized) > -0.7f)
		{
			timeSinceMoved = Time.time;
			timeSinceMouseDeltaMoved = 0f;
		}
		previousPosition = position;
		// Yaw eases back to the ship's heading once the ship has not moved forward for 1 s and
		// look input has been idle for 2 s.
		if (Time.time - timeSinceMoved >= FocusVehicleRotationVelocityTime && Time.time - timeSinceMouseDeltaMoved >= FocusVehicleRotationTime && bCameraLockSystem)
		{
			rotationEulers.y = Mathf.LerpAngle(rotationEulers.y, base.transform.rotation.eulerAngles.y, Time.deltaTime * FocusVehicleRotationAxisLerp);
		}
		else
		{
			rotationEulers.y += yawDelta;
		}
		// The pitch clamp keeps the view direction away from straight up or down, where
		// LookRotation with an up vector degenerates.
		rotationEulers.x = Mathf.Clamp(rotationEulers.x - pitchDelta, -XRotationClamp, XRotationClamp);
		rotationEulers.y = HawkMathUtils.Clamp0360(rotationEulers.y);
		float x = rotationEulers.x;
		if (bLookLeft || bLookRight)
		{
			// Look buttons snap yaw to the ship's heading, so back and side views are measured
			// from the ship.
			rotationEulers.y = base.transform.rotation.eulerAngles.y;
		}
		Vector3 focusPoint = base.transform.position + Vector3.up * defaultTargetHeight;
		Vector3 offset = Vector3.forward * distance;
		Vector3 cameraPosition;
		if (bWarping)
		{
			// Warp ignores the player's angles and trails the ship's own pitch and yaw.
			Quaternion pitchRotation = Quaternion.AngleAxis(base.transform.rotation.eulerAngles.x, Vector3.right);
			Quaternion yawRotation = Quaternion.AngleAxis(base.transform.rotation.eulerAngles.y, Vector3.up);
			cameraPosition = focusPoint - yawRotation * (pitchRotation * offset);
		}
		else if (bLookLeft && bLookRight)
		{
			Quaternion pitchRotation = Quaternion.AngleAxis(x, Vector3.right);
			// Adding 180 degrees puts the camera in front looking back, at 1.5 times the distance
			// (10 becomes 15).
			Quaternion yawRotation = Quaternion.AngleAxis(rotationEulers.y + 180f, Vector3.up);
			cameraPosition = focusPoint - yawRotation * (pitchRotation * (offset * 1.5f));
		}
		else if (bLookLeft)
		{
			Quaternion pitchRotation = Quaternion.AngleAxis(x, Vector3.right);
			Quaternion yawRotation = Quaternion.AngleAxis(rotationEulers.y, Vector3.up);
			// The quarter turn about the ship's up axis swings the offset sideways before pitch
			// and yaw apply.
			Quaternion sideRotation = Quaternion.AngleAxis(-90f, base.transform.up);
			cameraPosition = focusPoint - yawRotation * (pitchRotation * (sideRotation * -offset));
		}
		else if (bLookRight)
		{
			Quaternion pitchRotation = Quaternion.AngleAxis(x, Vector3.right);
			Quaternion yawRotation = Quaternion.AngleAxis(rotationEulers.y, Vector3.up);
			Quaternion sideRotation = Quaternion.AngleAxis(90f, base.transform.up);
			cameraPosition = focusPoint - yawRotation * (pitchRotation * (sideRotation * -offset));
		}
		else
		{
			Quaternion pitchRotation = Quaternion.AngleAxis(x, Vector3.right);
			Quaternion yawRotation = Quaternion.AngleAxis(rotationEulers.y, Vector3.up);
			cameraPosition = focusPoint - yawRotation * (pitchRotation * offset);
		}
		// Aim is taken before the collision adjustment, so the camera still faces the focus point
		// after being pulled in.
		Quaternion lookRotation = Quaternion.LookRotation(focusPoint - cameraPosition, Vector3.up);
		float targetDistance;
		if (HandleCollision(camera, focusPoint, out targetDistance, ref cameraPosition))
		{
			// Example: a hit at 0.4 clamps to 1, and distance eases toward 1 at a rate of
			// deltaTime × 10.
			float clampedDistance = Mathf.Clamp(targetDistance, 1f, defaultDistance);
			distance = Mathf.Lerp(distance, clampedDistance, Time.deltaTime * Lerp);
		}
		else
		{
			distance = Mathf.MoveTowards(distance, defaultDistance, Time.deltaTime * Lerp);
		}
		// followSpeed is 10 normally and 50 during warp, so the camera keeps up with the ship.
		camera.transform.position = Vector3.Lerp(camera.transform.position, cameraPosition, followSpeed * Time.deltaTime);
		camera.transform.rotation = camera.transform.rotation.SmoothDamp(lookRotation, ref currentRotVelocity, SmoothTime, Time.deltaTime);
	}

	public void SetUseLockSystem(bool bCameraLockSystem)
	{
		this.bCameraLockSystem = bCameraLockSystem;
	}

	public override bool IsFOVChangeAllowed()
	{
		if (warp)
		{
			// 1.1 s outlasts the one-second FOV blend, so other code cannot change the FOV while
			// the blend is still running.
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
		// Sets a fixed 20-degree pitch behind the ship's heading.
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
