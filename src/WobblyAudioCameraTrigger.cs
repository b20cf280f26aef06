/*
 * Tracks which gameplay cameras are inside this object's colliders by testing each camera's
 * position against the enabled child colliders' bounds just before that camera culls. Enter and
 * Exit keep the list free of repeats. They raise the per-camera events, plus the first-in and
 * last-out events when the count moves between 0 and 1. The manager callbacks are hooked while the
 * object is enabled. Disabling unhooks them and exits every camera still listed, so listeners get
 * matching exit events.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps the gameplay cameras whose position is inside its colliders, checked each time a camera
/// draws. Each entry and exit is reported, and the first to enter and the last to leave as well.
/// </summary>
public class WobblyAudioCameraTrigger : MonoBehaviour
{
    public delegate void WobblyWobblyAudioCameraTriggerCallback(GameplayCamera gameplayCamera);

    public event WobblyWobblyAudioCameraTriggerCallback onCameraEntered;
    public event WobblyWobblyAudioCameraTriggerCallback onCameraExited;
    public event WobblyWobblyAudioCameraTriggerCallback onFirstCameraEntered;
    public event WobblyWobblyAudioCameraTriggerCallback onLastCameraExited;

    private readonly List<GameplayCamera> cameras = new List<GameplayCamera>();

    public IEnumerable<GameplayCamera> GetGameplayCameras()
    {
        // Hands out a copy, so callers can iterate while entries and exits change the list.
        return cameras.ToArray();
    }

    public bool ContainsCamera(GameplayCamera gameplayCamera)
    {
        return gameplayCamera && cameras.Contains(gameplayCamera);
    }

    private void OnEnable()
    {
        GameplayCameraManager manager = UnitySingleton<GameplayCameraManager>.Instance;
        manager.onCameraPreCull.AddCallback(OnCameraPreCull);
        // An unassigned camera is exited immediately rather than at its next pre-cull test.
        manager.onCameraUnassigned.AddCallback(Exit);
    }

    private void OnDisable()
    {
        if (UnitySingleton<GameplayCameraManager>.InstanceExists)
        {
            GameplayCameraManager manager = UnitySingleton<GameplayCameraManager>.GetRawInstance();
            manager.onCameraPreCull.RemoveCallback(OnCameraPreCull);
            manager.onCameraUnassigned.RemoveCallback(Exit);
        }

        // Iterates a copy because Exit removes entries from the list it would be walking.
        foreach (GameplayCamera gameplayCamera in cameras.ToArray())
        {
            Exit(gameplayCamera);
        }
    }

    private void OnCameraPreCull(GameplayCamera gameplayCamera)
    {
        if (IsInside(gameplayCamera.transform.position))
        {
            Enter(gameplayCamera);
        }
        else
        {
            Exit(gameplayCamera);
        }
    }

    private bool IsInside(Vector3 position)
    {
        // Tests each collider's axis-aligned bounds, not its shape, so a rotated or round collider
        // counts a larger box as inside; for example, a sphere's corner regions pass.
        foreach (Collider collider in GetComponentsInChildren<Collider>())
        {
            if (collider.enabled && collider.bounds.Contains(position))
            {
                return true;
            }
        }

        return false;
    }

    private void Enter(GameplayCamera gameplayCamera)
    {
        if (cameras.Contains(gameplayCamera))
        {
            return;
        }

        cameras.Add(gameplayCamera);
        onCameraEntered?.Invoke(gameplayCamera);
        if (cameras.Count == 1)
        {
            onFirstCameraEntered?.Invoke(gameplayCamera);
        }
    }

    private void Exit(GameplayCamera gameplayCamera)
    {
        if (cameras.RemoveAll(item => ReferenceEquals(item, gameplayCamera)) == 0)
        {
            return;
        }

        onCameraExited?.Invoke(gameplayCamera);
        if (cameras.Count == 0)
        {
            onLastCameraExited?.Invoke(gameplayCamera);
        }
    }
}
