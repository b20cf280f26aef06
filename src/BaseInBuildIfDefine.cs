using UnityEngine;

/// <summary>
/// Marks an object that is kept in a build only where its define is set.
/// </summary>
public class BaseInBuildIfDefine : MonoBehaviour
{
}
