using UnityEngine;

/// <summary>
/// Movement rules shared by vehicles on the ground; HasCrashed tells a crash from a bump.
/// </summary>
public class PlayerVehicleRoadMovement : MonoBehaviour
{
    /// <summary>
    /// Speed into the surface, in m/s, from which a hit counts as a crash.
    /// </summary>
    private const float CrashSpeed = 3f;

    /// <summary>
    /// A hit on a layer in crashMask, by something that is not part of the vehicle, crashes when
    /// the speed into the surface reaches CrashSpeed; grazing along a wall does not. impactForce
    /// is that speed.
    /// </summary>
    public static bool HasCrashed(Collision collision, Transform vehicleTransform, int crashMask,
        out ContactPoint contactPoint, out float impactForce)
    {
        contactPoint = default;
        impactForce = 0f;

        if (collision.contactCount == 0 || (crashMask & (1 << collision.collider.gameObject.layer)) == 0)
        {
            return false;
        }

        if (vehicleTransform && collision.collider.transform.IsChildOf(vehicleTransform))
        {
            return false;
        }

        contactPoint = collision.GetContact(0);
        // Without a surface normal the whole closing speed counts.
        impactForce = contactPoint.normal == Vector3.zero
            ? collision.relativeVelocity.magnitude
            : Mathf.Abs(Vector3.Dot(collision.relativeVelocity, contactPoint.normal));
        return impactForce >= CrashSpeed;
    }
}
