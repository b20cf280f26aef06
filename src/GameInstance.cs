using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Owns the player controllers: each one that starts on the network is assigned here, and
/// unassigned when it goes. Finds players and characters, and gives the gamemode (the scene's,
/// else one of its own).
/// </summary>
public class GameInstance : UnitySingleton<GameInstance>
{
    private const int MaxAllowedLocalPlayers = 4;

    /// <summary>
    /// Players as a list that the callers may also take as an array.
    /// </summary>
    public class PlayerList<T> : List<T>
    {
        public PlayerList()
        {
        }

        public PlayerList(IEnumerable<T> items) : base(items)
        {
        }

        public static implicit operator T[](PlayerList<T> list)
        {
            return list.ToArray();
        }
    }

    public static event Action<PlayerController> onAssignedPlayerController;
    public static event Action<PlayerController> onUnassignedPlayerController;

    [SerializeField]
    private PhysicsPrecisionMode serverPhysicsPrecisionMode = PhysicsPrecisionMode.Full;

    private PlayerList<PlayerController> playerControllers = new PlayerList<PlayerController>();
    private BaseGamemode gamemode;

    /// <summary>
    /// How many players can play on one machine (split screen).
    /// </summary>
    public static int GetMaxAllowedLocalPlayers()
    {
        return MaxAllowedLocalPlayers;
    }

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

    public PlayerList<PlayerController> GetPlayerControllers()
    {
        return playerControllers;
    }

    public PlayerList<PlayerController> GetLocalPlayerControllers()
    {
        return new PlayerList<PlayerController>(playerControllers.FindAll(controller => controller && controller.IsLocal()));
    }

    public void IteratePlayerControllers(Action<PlayerController> callback)
    {
        foreach (PlayerController playerController in playerControllers.ToArray())
        {
            callback(playerController);
        }
    }

    public PlayerController GetPlayerControllerByNetworkID(uint networkId)
    {
        return playerControllers.Find(controller => controller && controller.networkObject != null && controller.networkObject.GetNetworkID() == networkId);
    }

    /// <summary>
    /// Every character in the world, players' and others'.
    /// </summary>
    public PlayerList<PlayerCharacter> GetPlayerCharacters()
    {
        return new PlayerList<PlayerCharacter>(FindObjectsOfType<PlayerCharacter>());
    }

    public PlayerCharacter GetPlayerCharacterByNetworkID(uint networkId)
    {
        return GetPlayerCharacters().Find(character => character.networkObject != null && character.networkObject.GetNetworkID() == networkId);
    }

    public BaseGamemode GetGamemode()
    {
        if (!gamemode)
        {
            gamemode = FindObjectOfType<BaseGamemode>();
            if (!gamemode)
                gamemode = gameObject.AddComponent<BaseGamemode>();
        }

        return gamemode;
    }

    public PhysicsPrecisionMode GetServerPhysicsPrecisionMode()
    {
        return serverPhysicsPrecisionMode;
    }
}
