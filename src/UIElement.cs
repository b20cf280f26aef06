using UnityEngine;

/// <summary>
/// Base of the game's UI components.
/// </summary>
public class UIElement : MonoBehaviour
{
    protected virtual void Awake()
    {
    }
}
