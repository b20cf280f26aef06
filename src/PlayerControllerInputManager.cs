using System.Collections.Generic;
using Rewired;
using UnityEngine;

/// <summary>
/// A player's input: their Rewired player, and whether gameplay input is on (it is off while any
/// handle holds it off).
/// </summary>
public class PlayerControllerInputManager : MonoBehaviour
{
    private readonly HashSet<object> gameplayInputLocks = new HashSet<object>();

    /// <summary>
    /// The Rewired player of a local player (numbered as its local player id), else null.
    /// </summary>
    public Player GetRewiredPlayer()
    {
        PlayerController playerController = GetComponent<PlayerController>();
        if (!playerController || playerController.GetLocalPlayerid() < 0)
        {
            return null;
        }

        return ReInput.players.GetPlayer(playerController.GetLocalPlayerid());
    }

    public bool IsGameplayInputEnabled()
    {
        return gameplayInputLocks.Count == 0;
    }

    /// <summary>
    /// With bStopMovement the character also comes to a halt where it is.
    /// </summary>
    public void DisableGameplayInput(object handle, bool bStopMovement = false)
    {
        gameplayInputLocks.Add(handle);

        PlayerController playerController = GetComponent<PlayerController>();
        PlayerCharacter playerCharacter = playerController ? playerController.GetPlayerCharacter() : null;
        Rigidbody hip = playerCharacter ? playerCharacter.GetHipRigidbody() : null;
        if (bStopMovement && hip)
        {
            hip.velocity = Vector3.zero;
        }
    }

    public void EnableGameplayInput(object handle)
    {
        gameplayInputLocks.Remove(handle);
    }
}
