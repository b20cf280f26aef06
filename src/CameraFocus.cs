using HawkNetworking;
using UnityEngine;

/// <summary>
/// A place a gameplay camera can be handed to. While it has the camera, UpdateCamera places it
/// each frame; the plain focus puts the camera at this transform. Subclasses move it their own way.
/// </summary>
public class CameraFocus : MonoBehaviour
{
    // How fast look input turns the camera, for the foci that read it.
    [SerializeField]
    protected float rotationSpeed = 1f;

    // What the camera's collision test hits.
    [SerializeField]
    private LayerMask collisionMask = Physics.DefaultRaycastLayers;

    // The camera this focus has now, if any.
    protected GameplayCamera gameplayCamera;

    protected virtual void Awake()
    {
    }

    protected virtual void OnDestroy()
    {
    }

    public virtual void OnFocus(GameplayCamera camera)
    {
        gameplayCamera = camera;
    }

    public virtual void OnUnfocus(GameplayCamera camera)
    {
        if (gameplayCamera == camera)
        {
            gameplayCamera = null;
        }
    }

    public virtual void UpdateCamera(GameplayCamera camera)
    {
        camera.transform.SetPositionAndRotation(transform.position, transform.rotation);
    }

    /// <summary>
    /// Whether the player's own FOV changes may apply while this focus has the camera.
    /// </summary>
    public virtual bool IsFOVChangeAllowed()
    {
        return true;
    }

    /// <summary>
    /// Keeps the camera from going through walls: when something lies between target and
    /// cameraPosition, the camera is pulled in to it, distance is how far that is from target,
    /// and the result is true.
    /// </summary>
    protected bool HandleCollision(GameplayCamera camera, Vector3 target, out float distance, ref Vector3 cameraPosition)
    {
        Vector3 direction = cameraPosition - target;
        distance = direction.magnitude;
        if (distance <= 0f)
        {
            return false;
        }

        // What this focus rides on (a vehicle, a player) is not in the way.
        HawkNetworkBehaviour owner = GetComponentInParent<HawkNetworkBehaviour>();
        Transform ignored = owner ? owner.transform : transform;

        bool bHit = false;
        foreach (RaycastHit hit in Physics.RaycastAll(target, direction / distance, distance, collisionMask, QueryTriggerInteraction.Ignore))
        {
            if (hit.distance < distance && !hit.transform.IsChildOf(ignored))
            {
                distance = hit.distance;
                cameraPosition = hit.point;
                bHit = true;
            }
        }

        return bHit;
    }
}
