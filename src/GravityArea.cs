using UnityEngine;

/// <summary>
/// An area with its own gravity: the bodies inside that use gravity fall along it instead of the
/// world's.
/// </summary>
public class GravityArea : BaseGravityArea
{
    [SerializeField]
    private Vector3 gravity = new Vector3(0f, -9.81f, 0f);

    public void SetGravity(Vector3 gravity)
    {
        this.gravity = gravity;
    }

    /// <summary>
    /// The change of velocity over one physics step that gives a body at the position this area's
    /// gravity in place of the world's, which the physics step still adds.
    /// </summary>
    protected Vector3 GetForceGravity(Vector3 position)
    {
        return (gravity - Physics.gravity) * Time.fixedDeltaTime;
    }

    protected override void UpdateGravity()
    {
        foreach (GravityRigidbody gravityRigidbody in gravityRigidbodies)
        {
            Rigidbody rigidbody = gravityRigidbody.GetRigidbody();
            if (rigidbody && rigidbody.useGravity)
            {
                gravityRigidbody.ApplyVelocity(GetForceGravity(rigidbody.position));
            }
        }
    }
}
