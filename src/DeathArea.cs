using UnityEngine;

/// <summary>
/// An area that is switched on and off through its GameObject.
/// </summary>
public class DeathArea : MonoBehaviour
{
}
