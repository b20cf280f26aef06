using UnityEngine;

/// <summary>
/// Keeps a body kinematic until a hand takes it: the first grab of the object (its GrabStat) turns
/// the body dynamic.
/// </summary>
public class TurnOffKinematicWhenGrabbed : MonoBehaviour
{
    private GrabStat grabStat;

    private void Awake()
    {
        grabStat = gameObject.GetOrAddComponent<GrabStat>();
        grabStat.onFirstGrab += OnFirstGrab;
    }

    private void OnDestroy()
    {
        if (grabStat)
        {
            grabStat.onFirstGrab -= OnFirstGrab;
        }
    }

    private void OnFirstGrab(PlayerCharacter character, RagdollHandJoint handJoint)
    {
        Rigidbody body = GetComponent<Rigidbody>();
        if (body)
        {
            body.isKinematic = false;
        }
    }
}
