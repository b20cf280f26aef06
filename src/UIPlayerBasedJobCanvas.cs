/*
 * Makes the job component canvas as a child named JobComponentCanvas on first request and returns
 * that same one afterwards; a destroyed one is made again.
 */
using UnityEngine;

/// <summary>
/// The canvas of a player's job UI.
/// </summary>
public class UIPlayerBasedJobCanvas : MonoBehaviour
{
    private UIJobComponentCanvas jobComponentCanvas;

    public UIJobComponentCanvas GetUIJobComponentCanvas()
    {
        if (!jobComponentCanvas)
        {
            GameObject canvas = new GameObject("JobComponentCanvas");
            canvas.transform.SetParent(transform, false);
            jobComponentCanvas = canvas.AddComponent<UIJobComponentCanvas>();
        }

        return jobComponentCanvas;
    }
}
