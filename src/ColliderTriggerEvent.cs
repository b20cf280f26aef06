using UnityEngine;

/// <summary>
/// Hands the trigger messages of its collider on to listeners: every collider that enters the
/// trigger is passed to onTriggerEnter.
/// </summary>
public class ColliderTriggerEvent : MonoBehaviour
{
    public ColliderTriggerUnityEvent onTriggerEnter = new ColliderTriggerUnityEvent();

    private void OnTriggerEnter(Collider other)
    {
        if (onTriggerEnter != null)
        {
            onTriggerEnter.Invoke(this, other);
        }
    }
}
