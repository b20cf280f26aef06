using UnityEngine;

/// <summary>
/// Two doors that slide apart and together: Set gives the state they move to, over openSeconds.
/// Each side slides by openDistance along its parent's right axis, the left one the other way.
/// </summary>
public class AutomaticDoubleDoor : MonoBehaviour
{
    [SerializeField]
    private Transform leftDoor;

    [SerializeField]
    private Transform rightDoor;

    [SerializeField]
    private float openDistance = 1f;

    [SerializeField]
    private float openSeconds = 1f;

    [SerializeField]
    private bool bOpen;

    private Vector3 leftClosedPosition;
    private Vector3 rightClosedPosition;
    private float openAmount;

    private void Awake()
    {
        if (leftDoor)
        {
            leftClosedPosition = leftDoor.localPosition;
        }

        if (rightDoor)
        {
            rightClosedPosition = rightDoor.localPosition;
        }

        openAmount = bOpen ? 1f : 0f;
        Apply();
    }

    public void Set(bool bOpen)
    {
        this.bOpen = bOpen;
    }

    /// <summary>
    /// True once the doors have got to where they were set to go.
    /// </summary>
    public bool HasFinished()
    {
        return openAmount == (bOpen ? 1f : 0f);
    }

    private void Update()
    {
        float target = bOpen ? 1f : 0f;
        if (openAmount != target)
        {
            openAmount = openSeconds > 0f ? Mathf.MoveTowards(openAmount, target, Time.deltaTime / openSeconds) : target;
            Apply();
        }
    }

    private void Apply()
    {
        if (leftDoor)
        {
            leftDoor.localPosition = leftClosedPosition + Vector3.left * (openDistance * openAmount);
        }

        if (rightDoor)
        {
            rightDoor.localPosition = rightClosedPosition + Vector3.right * (openDistance * openAmount);
        }
    }
}
