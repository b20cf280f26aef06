using UnityEngine;

/// <summary>
/// Where a job's UI panels go: its left side.
/// </summary>
public class UIJobComponentCanvas : MonoBehaviour
{
    private Transform leftTransform;

    public Transform GetLeftTransform()
    {
        if (!leftTransform)
        {
            leftTransform = new GameObject("Left").transform;
            leftTransform.SetParent(transform, false);
        }

        return leftTransform;
    }
}
