using UnityEngine;

/// <summary>
/// On a character in space: whether it is in air or not, as the server last set it (none until
/// then).
/// </summary>
public class SpacePlayerCharacter : MonoBehaviour
{
    private SpaceAirMode? currentAirMode;

    internal void ServerSetAirMode(SpaceAirMode airMode)
    {
        currentAirMode = airMode;
    }
}
