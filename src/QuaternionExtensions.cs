using UnityEngine;

/// <summary>
/// The game's Quaternion helpers.
/// </summary>
public static class QuaternionExtensions
{
    /// <summary>
    /// Eases a rotation toward target over about smoothTime, like Mathf.SmoothDamp for each
    /// component; velocity carries the rate of change from one call to the next.
    /// </summary>
    public static Quaternion SmoothDamp(this Quaternion rotation, Quaternion target, ref Quaternion velocity, float smoothTime, float deltaTime)
    {
        if (deltaTime <= 0f)
        {
            return rotation;
        }

        // Both on the same side of the sphere, so the damping takes the short way round.
        if (Quaternion.Dot(rotation, target) < 0f)
        {
            target = new Quaternion(-target.x, -target.y, -target.z, -target.w);
        }

        Vector4 result = new Vector4(
            Mathf.SmoothDamp(rotation.x, target.x, ref velocity.x, smoothTime, Mathf.Infinity, deltaTime),
            Mathf.SmoothDamp(rotation.y, target.y, ref velocity.y, smoothTime, Mathf.Infinity, deltaTime),
            Mathf.SmoothDamp(rotation.z, target.z, ref velocity.z, smoothTime, Mathf.Infinity, deltaTime),
            Mathf.SmoothDamp(rotation.w, target.w, ref velocity.w, smoothTime, Mathf.Infinity, deltaTime)).normalized;

        // The rate is kept tangent to the sphere so the result stays a unit rotation.
        Vector4 rate = new Vector4(velocity.x, velocity.y, velocity.z, velocity.w);
        rate -= Vector4.Dot(rate, result) * result;
        velocity = new Quaternion(rate.x, rate.y, rate.z, rate.w);

        return new Quaternion(result.x, result.y, result.z, result.w);
    }
}
