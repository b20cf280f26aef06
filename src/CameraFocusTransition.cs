using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Moves the camera from where it was to this transform over the duration, then holds it there.
/// </summary>
public class CameraFocusTransition : CameraFocus
{
    [SerializeField]
    private float duration = 1f;

    private readonly Dictionary<GameplayCamera, (Vector3 position, Quaternion rotation, float time)> starts = new Dictionary<GameplayCamera, (Vector3, Quaternion, float)>();

    public float GetDuration()
    {
        return duration;
    }

    /// <summary>
    /// Hands each controller's camera to this focus; yield it to wait until they have arrived.
    /// </summary>
    public IEnumerator SetToCamera(List<PlayerController> controllers)
    {
        foreach (PlayerController controller in controllers)
        {
            if (controller)
            {
                controller.SetOwnerCameraFocus(this, true);
            }
        }

        yield return new WaitForSeconds(duration);
    }

    public override void OnFocus(GameplayCamera camera)
    {
        base.OnFocus(camera);
        starts[camera] = (camera.transform.position, camera.transform.rotation, Time.time);
    }

    public override void OnUnfocus(GameplayCamera camera)
    {
        base.OnUnfocus(camera);
        starts.Remove(camera);
    }

    public override void UpdateCamera(GameplayCamera camera)
    {
        if (!starts.TryGetValue(camera, out var start))
        {
            base.UpdateCamera(camera);
            return;
        }

        float t = duration > 0f ? Mathf.Clamp01((Time.time - start.time) / duration) : 1f;
        camera.transform.SetPositionAndRotation(Vector3.Lerp(start.position, transform.position, t), Quaternion.Slerp(start.rotation, transform.rotation, t));
    }
}
