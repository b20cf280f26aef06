using UnityEngine;

/// <summary>
/// Base of the game's UI components.
/// </summary>
public class UIElement : MonoBehaviour
{
    protected virtual void Awake()
    {
    }

    public virtual void Show()
    {
        gameObject.SetActive(true);
    }

    public virtual void Hide()
    {
        gameObject.SetActive(false);
    }
}
