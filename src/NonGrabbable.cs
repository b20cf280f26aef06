using UnityEngine;

/// <summary>
/// Marks an object that players' hands may no longer take hold of.
/// </summary>
public class NonGrabbable : MonoBehaviour
{
}
