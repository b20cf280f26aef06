using System.Collections.Generic;
using HawkNetworking;

/// <summary>
/// Keeps the gameplay cameras (each one joins while it is enabled) and the callbacks that follow
/// them: when a camera is assigned or unassigned, and when it is about to draw a frame (pre-cull)
/// and has drawn it (post-render).
/// </summary>
public class GameplayCameraManager : UnitySingleton<GameplayCameraManager>
{
    public readonly HawkAction<GameplayCamera> onCameraPreCull = new HawkAction<GameplayCamera>();
    public readonly HawkAction<GameplayCamera> onCameraPostRender = new HawkAction<GameplayCamera>();
    public readonly HawkAction<GameplayCamera> onCameraAssigned = new HawkAction<GameplayCamera>();
    public readonly HawkAction<GameplayCamera> onCameraUnassigned = new HawkAction<GameplayCamera>();

    private readonly List<GameplayCamera> cameras = new List<GameplayCamera>();

    public List<GameplayCamera> GetCameras()
    {
        return cameras;
    }

    internal void AssignCamera(GameplayCamera gameplayCamera)
    {
        if (!cameras.Contains(gameplayCamera))
        {
            cameras.Add(gameplayCamera);
            onCameraAssigned.Invoke(gameplayCamera);
        }
    }

    internal void UnassignCamera(GameplayCamera gameplayCamera)
    {
        if (cameras.RemoveAll(item => ReferenceEquals(item, gameplayCamera)) > 0)
        {
            onCameraUnassigned.Invoke(gameplayCamera);
        }
    }
}
