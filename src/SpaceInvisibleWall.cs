/*
 * Feeds a per-camera skybox render texture into this wall's material. When enabled, it hooks every
 * current and future gameplay camera through SpaceGameplayCameraOnlySkybox.SetupHook and stores
 * the texture returned for each camera. Just before a camera culls, that camera's texture is
 * written into the renderer's property block, so each camera draws the wall with its own sky.
 * Disabling unhooks the cameras and forgets the textures.
 */
using System.Collections.Generic;
using Rewired;
using UnityEngine;

public class SpaceInvisibleWall : MonoBehaviour
{
	[SerializeField]
	private Renderer renderer;

	/// <summary>
	/// The shader property id is resolved once and shared by all instances.
	/// </summary>
	private static int Shader_SkyboxWall = Shader.PropertyToID("_SkyboxWall");

	/// <summary>
	/// Created in Awake and reused on every pre-cull, so per-camera values never touch the shared
	/// material.
	/// </summary>
	private MaterialPropertyBlock propertyBlock;

	/// <summary>
	/// Holds one texture per camera, filled by OnCameraAssigned; a camera without an entry leaves
	/// the property block unchanged.
	/// </summary>
	private Dictionary<GameplayCamera, RenderTexture> skyboxTextureDic = new Dictionary<GameplayCamera, RenderTexture>();

	private void Awake()
	{
		propertyBlock = new MaterialPropertyBlock();
	}

	private void OnEnable()
	{
		if (UnitySingleton<GameplayCameraManager>.Instance)
		{
			UnitySingleton<GameplayCameraManager>.GetRawInstance().onCameraPreCull.AddCallback(OnCameraPreCull);
			UnitySingleton<GameplayCameraManager>.GetRawInstance().onCameraAssigned.AddCallback(OnCameraAssigned);
			UnitySingleton<GameplayCameraManager>.GetRawInstance().onCameraUnassigned.AddCallback(OnCameraUnassigned);
			// Cameras assigned before this component was enabled raise no event here, so they are
			// hooked by hand.
			foreach (GameplayCamera camera in UnitySingleton<GameplayCameraManager>.GetRawInstance().GetCameras())
			{
				OnCameraAssigned(camera);
			}
		}
	}

	private void OnCameraAssigned(GameplayCamera gameplayCamera)
	{
		SpaceGameplayCameraOnlySkybox.SetupHook(gameplayCamera, out var skyboxTexture);
		// The indexer overwrites, so a camera assigned twice keeps only its latest texture.
		skyboxTextureDic[gameplayCamera] = skyboxTexture;
	}

	private void OnCameraUnassigned(GameplayCamera gameplayCamera)
	{
		SpaceGameplayCameraOnlySkybox.UnsetupHook(gameplayCamera);
	}

	private void OnDisable()
	{
		// If the manager no longer exists, nothing is unhooked and the dictionary is kept.
		if (!UnitySingleton<GameplayCameraManager>.InstanceExists)
		{
			return;
		}
		UnitySingleton<GameplayCameraManager>.GetRawInstance().onCameraPreCull.RemoveCallback(OnCameraPreCull);
		UnitySingleton<GameplayCameraManager>.GetRawInstance().onCameraAssigned.RemoveCallback(OnCameraAssigned);
		UnitySingleton<GameplayCameraManager>.GetRawInstance().onCameraUnassigned.RemoveCallback(OnCameraUnassigned);
		foreach (GameplayCamera camera in UnitySingleton<GameplayCameraManager>.GetRawInstance().GetCameras())
		{
			SpaceGameplayCameraOnlySkybox.UnsetupHook(camera);
		}
		skyboxTextureDic.Clear();
	}

	private void OnCameraPreCull(GameplayCamera gameplayCamera)
	{
		if (skyboxTextureDic.TryGetValue(gameplayCamera, out var value))
		{
			// Reading the current block first preserves other per-renderer properties; only the
			// skybox texture is replaced.
			renderer.GetPropertyBlock(propertyBlock);
			propertyBlock.SetTexture(Shader_SkyboxWall, value);
			renderer.SetPropertyBlock(propertyBlock);
		}
	}
}
