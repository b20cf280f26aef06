using UnityEngine;

/// <summary>
/// A floor piece held in place until a puzzle lets it go: Fall(true) drops it under gravity,
/// Fall(false) puts it back where it started and holds it there again.
/// </summary>
public class PuzzleFallingFloor : MonoBehaviour
{
    [SerializeField]
    private Rigidbody body;

    private Vector3 startPosition;
    private Quaternion startRotation;
    private bool bFallen;

    private void Awake()
    {
        startPosition = transform.position;
        startRotation = transform.rotation;
        if (body)
        {
            body.isKinematic = true;
        }
    }

    public void Fall(bool bFall)
    {
        if (bFallen == bFall)
        {
            return;
        }

        bFallen = bFall;
        if (!bFall)
        {
            transform.SetPositionAndRotation(startPosition, startRotation);
        }

        if (body)
        {
            body.velocity = Vector3.zero;
            body.isKinematic = !bFall;
        }
    }
}
