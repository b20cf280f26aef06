/*
 * Subclass of UIPlayerBasedCanvas that adds no members of its own.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIPlayerBasedDeveloperCanvas : UIPlayerBasedCanvas
{
}
