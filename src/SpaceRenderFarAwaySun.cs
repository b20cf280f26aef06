/*
 * Keeps an object at the same offset from whichever camera is rendering, placed opposite
 * directionTransform's forward. Before each gameplay or skybox-only camera culls, the object is
 * moved to the camera position minus forward times its starting distance from the world origin;
 * after that camera renders, it is put back at its spawn position. Callbacks are registered in
 * Start and removed in OnDestroy.
 */
using UnityEngine;

public class SpaceRenderFarAwaySun : MonoBehaviour
{
    [SerializeField]
    private Transform directionTransform;

    private float distanceFromCenter;

    private Vector3 spawnPosition;
    
    private void Start()
    {
        // Distance from the world origin at start, so an object spawned at (0, 0, 1000) is kept
        // 1000 units from every camera.
        distanceFromCenter = transform.position.magnitude;
        spawnPosition = transform.position;

        if (UnitySingleton<GameplayCameraManager>.Instance)
        {
            UnitySingleton<GameplayCameraManager>.GetRawInstance().onCameraPreCull.AddCallback(OnCameraPreCull);
            UnitySingleton<GameplayCameraManager>.GetRawInstance().onCameraPostRender.AddCallback(OnCameraPostRender);
        }
        
        SpaceGameplayCameraOnlySkybox.onPreCull += OnlySkyBoxCameraPreCull;
        SpaceGameplayCameraOnlySkybox.onPostRender += OnlySkyBoxCameraPostRender;
    }

    private void OnDestroy()
    {
        if (UnitySingleton<GameplayCameraManager>.InstanceExists)
        {
            UnitySingleton<GameplayCameraManager>.GetRawInstance().onCameraPreCull.RemoveCallback(OnCameraPreCull);
            UnitySingleton<GameplayCameraManager>.GetRawInstance().onCameraPostRender.RemoveCallback(OnCameraPostRender);
        }
        
        SpaceGameplayCameraOnlySkybox.onPreCull -= OnlySkyBoxCameraPreCull;
        SpaceGameplayCameraOnlySkybox.onPostRender -= OnlySkyBoxCameraPostRender;
    }

    private void OnCameraPostRender(GameplayCamera gameplayCamera)
    {
        OnlySkyBoxCameraPostRender(gameplayCamera.GetCamera());
    }

    private void OnCameraPreCull(GameplayCamera gameplayCamera)
    {
        OnlySkyBoxCameraPreCull(gameplayCamera.GetCamera());
    }
    
    private void OnlySkyBoxCameraPostRender(Camera camera)
    {
        transform.position = spawnPosition;
    }

    private void OnlySkyBoxCameraPreCull(Camera camera)
    {
        transform.position = camera.transform.position - directionTransform.forward * distanceFromCenter;
    }
}
