using UnityEngine;

/// <summary>
/// A door that slides open and shut: Set gives the state it moves to, over openSeconds. The door
/// part (when set) slides by openOffset, in its parent's space, when open.
/// </summary>
public class AutomaticDoor : MonoBehaviour
{
    [SerializeField]
    private Transform door;

    [SerializeField]
    private Vector3 openOffset = new Vector3(0f, 3f, 0f);

    [SerializeField]
    private float openSeconds = 1f;

    [SerializeField]
    private bool bOpen;

    private Vector3 closedPosition;
    private float openAmount;

    private void Awake()
    {
        if (door)
        {
            closedPosition = door.localPosition;
        }

        openAmount = bOpen ? 1f : 0f;
        Apply();
    }

    /// <summary>
    /// Opens (true) or closes (false) the door.
    /// </summary>
    public void Set(bool b)
    {
        bOpen = b;
    }

    /// <summary>
    /// True once the door has shut all the way.
    /// </summary>
    public bool IsClosed()
    {
        return !bOpen && openAmount <= 0f;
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
        if (door)
        {
            door.localPosition = closedPosition + openOffset * openAmount;
        }
    }
}
