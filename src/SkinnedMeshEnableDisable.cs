using UnityEngine;

/// <summary>
/// Marks the part of a character that holds its skinned body mesh, to be switched on and off
/// whole.
/// </summary>
public class SkinnedMeshEnableDisable : MonoBehaviour
{
}
