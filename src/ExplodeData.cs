using UnityEngine;

/// <summary>
/// One explosion: where it went off, how far it reaches and how hard it pushes.
/// </summary>
public struct ExplodeData
{
    public Vector3 position;
    public float radius;
    public float force;
    public float upwardsModifier;

    /// <summary>
    /// Pushes the body away from the explosion, weaker the further it is; nothing past the radius.
    /// </summary>
    public void ApplyForce(Rigidbody rigidbody)
    {
        if (rigidbody)
        {
            rigidbody.AddExplosionForce(force, position, radius, upwardsModifier, ForceMode.Impulse);
        }
    }
}
