/*
 * Billboards the object toward whichever camera is about to render it, covering both gameplay
 * cameras and the skybox-only camera. It subscribes in OnEnable and unsubscribes in OnDisable only
 * while playing, so in edit mode it never rotates.
 */
using Rewired;
using UnityEngine;

[ExecuteInEditMode, ExecuteAlways]
public class SpaceHaloRenderer : MonoBehaviour
{
	private void OnEnable()
	{
		if (Application.isPlaying)
		{
			if (UnitySingleton<GameplayCameraManager>.Instance)
			{
				// Turning just before each camera culls lets one halo face every camera correctly
				// during that camera's own render.
				UnitySingleton<GameplayCameraManager>.GetRawInstance().onCameraPreCull.AddCallback(OnCameraPreCull);
			}
			SpaceGameplayCameraOnlySkybox.onPreCull += OnOnlySkyboxOnPreCull;
		}
	}

	private void OnDisable()
	{
		if (Application.isPlaying)
		{
			if (UnitySingleton<GameplayCameraManager>.Instance)
			{
				UnitySingleton<GameplayCameraManager>.GetRawInstance().onCameraPreCull.RemoveCallback(OnCameraPreCull);
			}
			SpaceGameplayCameraOnlySkybox.onPreCull -= OnOnlySkyboxOnPreCull;
		}
	}

	private void OnCameraPreCull(GameplayCamera gameplayCamera)
	{
		FocusOnCamera(gameplayCamera.GetCamera());
	}

	private void OnOnlySkyboxOnPreCull(Camera camera)
	{
		FocusOnCamera(camera);
	}

	private void FocusOnCamera(Camera camera)
	{
		Vector3 normalized = (base.transform.position - camera.transform.position).normalized;
		// Forward points from the camera to the halo, and world up stops it from rolling; with the
		// camera at the origin and the halo at (0,0,10), the result is the identity rotation.
		base.transform.rotation = Quaternion.LookRotation(normalized, Vector3.up);
	}
}
