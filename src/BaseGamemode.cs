using System;
using HawkNetworking;
using UnityEngine;

/// <summary>
/// Spawns the players' characters: from the prefab given (a bare PlayerCharacter, which builds
/// its own body, when there is none), at a spawn point (the scene's first, else the controller's
/// own place when none is given), replacing the character the player had.
/// </summary>
public class BaseGamemode : MonoBehaviour
{
    [SerializeField]
    private PlayerCharacter playerCharacterPrefab;

    /// <summary>
    /// Server: gives the player a new character. One that needs the network context is only
    /// spawned where the network is run (the server).
    /// </summary>
    public void SpawnPlayerCharacter(PlayerController playerController, PlayerCharacter prefabOverride, PlayerCharacterSpawnPoint spawnPoint, bool bRequireNetworkContext, Action<PlayerCharacter> onSpawned)
    {
        if (!playerController || playerController.networkObject == null)
        {
            return;
        }

        if (bRequireNetworkContext && !playerController.networkObject.IsServer())
        {
            return;
        }

        if (playerController.GetPlayerCharacter())
        {
            playerController.ServerDestoryPlayerCharacter(false, bRequireNetworkContext);
        }

        if (!spawnPoint)
        {
            spawnPoint = FindObjectOfType<PlayerCharacterSpawnPoint>();
        }

        Transform spawnTransform = spawnPoint ? spawnPoint.GetSpawnTransform() : playerController.transform;
        PlayerCharacter prefab = prefabOverride ? prefabOverride : playerCharacterPrefab;
        GameObject instance;
        if (prefab)
        {
            instance = Instantiate(prefab.gameObject, spawnTransform.position, spawnTransform.rotation);
        }
        else
        {
            instance = new GameObject();
            instance.transform.position = spawnTransform.position;
            instance.transform.rotation = spawnTransform.rotation;
            instance.AddComponent<PlayerCharacter>();
        }

        instance.name = playerController.name + "Character";
        HawkNetworkManager.DefaultInstance.NetworkSpawn(instance);

        PlayerCharacter playerCharacter = instance.GetComponent<PlayerCharacter>();
        playerCharacter.ServerSetPlayerController(playerController);
        playerController.ApplySavedClothes();
        playerController.ServerOnPlayerCharacterSpawned(playerCharacter);

        if (spawnPoint)
        {
            spawnPoint.OnPlayerCharacterSpawned(playerCharacter);
        }

        onSpawned?.Invoke(playerCharacter);
    }

    public void RespawnPlayerCharacter(PlayerController playerController, PlayerCharacterSpawnPoint spawnPoint, bool bRequireNetworkContext = false)
    {
        SpawnPlayerCharacter(playerController, null, spawnPoint, bRequireNetworkContext, null);
    }

    /// <summary>
    /// At the scene's spawn point number spawnIndex (wrapping round); -1 for the first.
    /// </summary>
    public void RespawnPlayerCharacter(PlayerController playerController, int spawnIndex, Action<PlayerCharacter> onSpawned)
    {
        PlayerCharacterSpawnPoint[] spawnPoints = FindObjectsOfType<PlayerCharacterSpawnPoint>();
        PlayerCharacterSpawnPoint spawnPoint = spawnPoints.Length > 0 ? spawnPoints[Mathf.Max(spawnIndex, 0) % spawnPoints.Length] : null;
        SpawnPlayerCharacter(playerController, null, spawnPoint, false, onSpawned);
    }
}
