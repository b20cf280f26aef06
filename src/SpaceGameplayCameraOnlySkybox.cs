/*
 * Maintains a helper camera under a gameplay camera that renders only the SkyboxExtra layer into a
 * screen-sized render texture. SetupHook finds or creates the helper and adds a reference;
 * UnsetupHook removes one, and the helper destroys itself when the count reaches zero. Before each
 * cull it copies the gameplay camera's settings, then forces a full viewport, its own layer mask,
 * occlusion culling off and its own target. It raises static events around rendering so other code
 * can adjust the camera. Applying settings resizes the texture to match the screen.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;

public class SpaceGameplayCameraOnlySkybox : MonoBehaviour
{
	private int keepAliveRefCount;

	private Camera camera;

	private Camera gameplayCamera_Camera;

	private GameplayCamera gameplayCamera;

	private RenderTexture renderTexture;

	private int skyboxExtraMask;

	private Rect fullViewport;

	public static event Action<Camera> onPreCull;

	public static event Action<Camera> onPostRender;

	public static void SetupHook(GameplayCamera gameplayCamera, out RenderTexture renderTexture)
	{
		renderTexture = null;
		SpaceGameplayCameraOnlySkybox spaceGameplayCameraOnlySkybox = gameplayCamera.GetComponentInChildren<SpaceGameplayCameraOnlySkybox>();
		if (!spaceGameplayCameraOnlySkybox)
		{
			// The new object sits at zero local offset under the gameplay camera, so the helper
			// shares its pose.
			spaceGameplayCameraOnlySkybox = new GameObject(gameplayCamera.name + "_" + typeof(SpaceGameplayCameraOnlySkybox))
			{
				transform = 
				{
					parent = gameplayCamera.transform,
					localPosition = Vector3.zero,
					localRotation = Quaternion.identity
				}
			}.AddComponent<SpaceGameplayCameraOnlySkybox>();
		}
		if (spaceGameplayCameraOnlySkybox)
		{
			spaceGameplayCameraOnlySkybox.AddKeepAliveRef();
			// AddComponent on an active object runs Awake immediately, so the texture already
			// exists here.
			renderTexture = spaceGameplayCameraOnlySkybox.renderTexture;
		}
	}

	public static void UnsetupHook(GameplayCamera gameplayCamera)
	{
		SpaceGameplayCameraOnlySkybox spaceGameplayCameraOnlySkybox = gameplayCamera.GetComponentInChildren<SpaceGameplayCameraOnlySkybox>();
		if (spaceGameplayCameraOnlySkybox)
		{
			spaceGameplayCameraOnlySkybox.RemoveKeepAliveRef();
		}
	}

	private void Awake()
	{
		gameplayCamera = GetComponentInParent<GameplayCamera>();
		gameplayCamera_Camera = gameplayCamera.GetCamera();
		camera = base.gameObject.AddComponent<Camera>();
		// A zero event mask keeps the helper camera from sending mouse events.
		camera.eventMask = 0;
		// A depth of 0 means the texture has no depth buffer.
		renderTexture = new RenderTexture(Screen.width, Screen.height, 0);
		renderTexture.name = base.name + "_RenderTexture";
		skyboxExtraMask = LayerMask.GetMask("SkyboxExtra");
		camera.CopyFrom(gameplayCamera_Camera);
		camera.targetTexture = renderTexture;
		fullViewport = new Rect(0f, 0f, 1f, 1f);
	}

	private void OnEnable()
	{
		SaveGameManager.onApplySettings += OnApplySettings;
	}

	private void OnDisable()
	{
		SaveGameManager.onApplySettings -= OnApplySettings;
	}

	private void OnApplySettings()
	{
		bool bSizeChanged = false;
		if (renderTexture.width != Screen.width)
		{
			bSizeChanged = true;
		}
		if (renderTexture.height != Screen.height)
		{
			bSizeChanged = true;
		}
		if (bSizeChanged && renderTexture)
		{
			// A created texture must be released before its size changes; Create then reallocates
			// it at the new size.
			renderTexture.Release();
			renderTexture.width = Screen.width;
			renderTexture.height = Screen.height;
			renderTexture.Create();
		}
	}

	private void OnPreCull()
	{
		UnitySingleton<GameplayCameraManager>.GetRawInstance().onCameraPreCull.Invoke(gameplayCamera);
		// CopyFrom also overwrites the viewport, culling mask and target, so those are set again
		// right after.
		camera.CopyFrom(gameplayCamera_Camera);
		camera.rect = fullViewport;
		camera.cullingMask = skyboxExtraMask;
		camera.useOcclusionCulling = false;
		camera.targetTexture = renderTexture;
		if (SpaceGameplayCameraOnlySkybox.onPreCull != null)
		{
			SpaceGameplayCameraOnlySkybox.onPreCull(camera);
		}
	}

	private void OnPostRender()
	{
		if (SpaceGameplayCameraOnlySkybox.onPostRender != null)
		{
			SpaceGameplayCameraOnlySkybox.onPostRender(camera);
		}
	}

	private void OnDestroy()
	{
		if (renderTexture)
		{
			renderTexture.Release();
			UnityEngine.Object.Destroy(renderTexture);
			renderTexture = null;
		}
	}

	private void AddKeepAliveRef()
	{
		keepAliveRefCount++;
	}

	private void RemoveKeepAliveRef()
	{
		keepAliveRefCount--;
		// Using <= 0 means extra removals still destroy the helper.
		if (keepAliveRefCount <= 0)
		{
			UnityEngine.Object.Destroy(base.gameObject);
		}
	}
}
