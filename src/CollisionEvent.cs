using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Hands the collision messages of its collider on to listeners: every collision that begins is
/// passed to onCollisionEnter.
/// </summary>
public class CollisionEvent : MonoBehaviour
{
    public UnityEvent<CollisionEvent, Collision> onCollisionEnter = new UnityEvent<CollisionEvent, Collision>();

    private void OnCollisionEnter(Collision collision)
    {
        if (onCollisionEnter != null)
        {
            onCollisionEnter.Invoke(this, collision);
        }
    }
}
