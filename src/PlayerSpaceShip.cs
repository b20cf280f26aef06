using UnityEngine;

/// <summary>
/// A space ship that players fly; its seats are its ActionEnterExitInteracts.
/// </summary>
public class PlayerSpaceShip : MonoBehaviour
{
}
