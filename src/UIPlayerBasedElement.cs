using UnityEngine;

/// <summary>
/// A UI element that belongs to one player.
/// </summary>
public class UIPlayerBasedElement : UIElement
{
}
