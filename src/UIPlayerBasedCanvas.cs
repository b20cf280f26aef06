using UnityEngine;

/// <summary>
/// A canvas that belongs to one player.
/// </summary>
public class UIPlayerBasedCanvas : UIElement
{
}
