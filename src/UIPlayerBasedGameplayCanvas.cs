using UnityEngine;

/// <summary>
/// The canvas a player's gameplay UI goes on, with the generic parts (the money display).
/// </summary>
public class UIPlayerBasedGameplayCanvas : MonoBehaviour
{
    private UIPlayerBasedGenericCanvas genericCanvas;

    public UIPlayerBasedGenericCanvas GetGenericCanvas()
    {
        if (!genericCanvas)
        {
            GameObject canvas = new GameObject("GenericCanvas");
            canvas.transform.SetParent(transform, false);
            genericCanvas = canvas.AddComponent<UIPlayerBasedGenericCanvas>();
        }

        return genericCanvas;
    }
}
