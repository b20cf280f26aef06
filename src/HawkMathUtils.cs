using UnityEngine;

/// <summary>
/// Maths helpers of the game's own library.
/// </summary>
public static class HawkMathUtils
{
    /// <summary>
    /// The torque that turns the body toward the rotation like a damped spring: frequency is how
    /// fast it swings there, damping how much the swing is held back (1 arrives without
    /// overshooting). Made for one physics step, for AddTorque in Force mode.
    /// </summary>
    public static Vector3 ComputeTorque(Rigidbody rigidbody, Quaternion rotation, float frequency = 6f, float damping = 1f)
    {
        float stiffness = (6f * frequency) * (6f * frequency) * 0.25f;
        float drag = 4.5f * frequency * damping;
        float deltaTime = Time.fixedDeltaTime;
        float g = 1f / (1f + drag * deltaTime + stiffness * deltaTime * deltaTime);
        float stiffnessG = stiffness * g;
        float dragG = (drag + stiffness * deltaTime) * g;

        // The short way round: at most 180 degrees.
        Quaternion difference = rotation * Quaternion.Inverse(rigidbody.rotation);
        if (difference.w < 0f)
        {
            difference = new Quaternion(-difference.x, -difference.y, -difference.z, -difference.w);
        }

        difference.ToAngleAxis(out float angle, out Vector3 axis);
        Vector3 angularAcceleration = axis * (angle * Mathf.Deg2Rad * stiffnessG) - rigidbody.angularVelocity * dragG;
        return angularAcceleration * rigidbody.mass;
    }

    /// <summary>
    /// The angle brought into [0, 360).
    /// </summary>
    public static float Clamp0360(float angle)
    {
        return Mathf.Repeat(angle, 360f) % 360f;
    }

    /// <summary>
    /// A random point between two spheres round center (at a distance from minRadius to maxRadius),
    /// within a slice of directions: a yaw from minYaw to maxYaw (turned by yawOffset) and a pitch
    /// from minPitch to maxPitch, in degrees, from the world's forward.
    /// </summary>
    public static Vector3 GetRandomPointInsideTwoSphereArc(Vector3 center, float minRadius, float maxRadius, float yawOffset, float minYaw, float maxYaw, float minPitch, float maxPitch)
    {
        float yaw = yawOffset + Random.Range(minYaw, maxYaw);
        float pitch = Random.Range(minPitch, maxPitch);
        float radius = Random.Range(minRadius, maxRadius);
        return center + Quaternion.Euler(pitch, yaw, 0f) * Vector3.forward * radius;
    }
}
