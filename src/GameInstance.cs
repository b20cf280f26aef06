using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Owns the player controllers: each one that starts on the network is assigned here, and
/// unassigned when it goes.
/// </summary>
public class GameInstance : UnitySingleton<GameInstance>
{
    public static event Action<PlayerController> onAssignedPlayerController;
    public static event Action<PlayerController> onUnassignedPlayerController;

    private List<PlayerController> playerControllers = new List<PlayerController>();

    public void AssignPlayerController(PlayerController playerController)
    {
        if (playerControllers.Contains(playerController))
            return;

        playerControllers.Add(playerController);
        onAssignedPlayerController?.Invoke(playerController);
    }

    public void UnassignPlayerController(PlayerController playerController)
    {
        if (playerControllers.Remove(playerController))
            onUnassignedPlayerController?.Invoke(playerController);
    }

    public List<PlayerController> GetPlayerControllers()
    {
        return playerControllers;
    }
}
