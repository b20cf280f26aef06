using System;
using System.Collections;
using System.Collections.Generic;
using HawkNetworking;
using UnityEngine;

/// <summary>
/// One player: assigned to the GameInstance when it starts on the network, when the server also
/// has the gamemode spawn its character. It holds the player's parts (input, input hints,
/// interactor, UI, employment, pet), the character it plays and the owner's camera state, and it
/// reports the character's spawns and ends.
/// </summary>
public class PlayerController : HawkNetworkBehaviour
{
    public event Action<PlayerController, PlayerCharacter> onPlayerSpawned;
    public event Action<PlayerController, PlayerCharacter> onServerPlayerSpawned;
    public event Action<PlayerController, PlayerCharacter> onPlayerDestroyed;
    public event Action<PlayerController, PlayerCharacter> onServerPlayerDestroyed;

    private byte RPC_SERVER_REQUEST_RESPAWN;

    private PlayerCharacter playerCharacter;
    private Transform playerTransformOverride;
    private int localPlayerId = -1;
    private readonly HashSet<object> respawnLocks = new HashSet<object>();

    private CameraFocus cameraFocus;
    private CameraShakeSettings lastCameraShake;
    private bool bMinimapVisible = true;

    private SavePlayerPersistentData playerPersistentData;

    private PlayerControllerInputManager inputManager;
    private PlayerControllerInputHint inputHint;
    private PlayerControllerInteractor interactor;
    private PlayerControllerUI playerControllerUI;
    private PlayerControllerEmployment employment;
    private PlayerControllerPet pet;

    protected override void Awake()
    {
        base.Awake();

        inputManager = GetOrAdd<PlayerControllerInputManager>();
        inputHint = GetOrAdd<PlayerControllerInputHint>();
        interactor = GetOrAdd<PlayerControllerInteractor>();
        playerControllerUI = GetOrAdd<PlayerControllerUI>();
        employment = GetOrAdd<PlayerControllerEmployment>();
        pet = GetOrAdd<PlayerControllerPet>();
    }

    private T GetOrAdd<T>() where T : Component
    {
        T component = GetComponent<T>();
        return component ? component : gameObject.AddComponent<T>();
    }

    protected override void RegisterRPCs(HawkNetworkObject networkObject)
    {
        base.RegisterRPCs(networkObject);

        RPC_SERVER_REQUEST_RESPAWN = networkObject.RegisterRPC(ServerRequestRespawn);
    }

    protected override void NetworkStart(HawkNetworkObject networkObject)
    {
        base.NetworkStart(networkObject);

        if (IsLocal())
        {
            localPlayerId = NextFreeLocalPlayerId();
        }

        UnitySingleton<GameInstance>.Instance.AssignPlayerController(this);

        if (networkObject.IsServer())
        {
            BaseGamemode gamemode = UnitySingleton<GameInstance>.Instance.GetGamemode();
            if (gamemode)
            {
                gamemode.SpawnPlayerCharacter(this, null, null, false, null);
            }
        }
    }

    private int NextFreeLocalPlayerId()
    {
        List<PlayerController> localControllers = UnitySingleton<GameInstance>.Instance.GetLocalPlayerControllers();
        for (int id = 0; ; id++)
        {
            if (!localControllers.Exists(controller => controller != this && controller.localPlayerId == id))
            {
                return id;
            }
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        // A player who leaves takes their character along.
        if (playerCharacter)
            Destroy(playerCharacter.gameObject);

        if (GameInstance.InstanceExists)
            UnitySingleton<GameInstance>.Instance.UnassignPlayerController(this);
    }

    public bool IsLocal()
    {
        return networkObject != null && networkObject.IsOwner();
    }

    /// <summary>
    /// Which of this machine's players it is (0 for the first), or -1 for a remote player.
    /// </summary>
    public int GetLocalPlayerid()
    {
        return localPlayerId;
    }

    public PlayerCharacter GetPlayerCharacter()
    {
        return playerCharacter;
    }

    internal void SetPlayerCharacter(PlayerCharacter playerCharacter)
    {
        this.playerCharacter = playerCharacter;
        playerTransformOverride = null;
        cameraFocus = null;
        onPlayerSpawned?.Invoke(this, playerCharacter);
    }

    internal void ServerOnPlayerCharacterSpawned(PlayerCharacter playerCharacter)
    {
        onServerPlayerSpawned?.Invoke(this, playerCharacter);
    }

    internal void OnPlayerCharacterDestroyed(PlayerCharacter playerCharacter)
    {
        if (this.playerCharacter == playerCharacter)
        {
            this.playerCharacter = null;
        }

        if (networkObject != null && networkObject.IsServer())
        {
            onServerPlayerDestroyed?.Invoke(this, playerCharacter);
        }

        onPlayerDestroyed?.Invoke(this, playerCharacter);
    }

    internal void OnPlayerCharacterKilled(PlayerCharacter playerCharacter, float respawnSeconds)
    {
        if (IsLocal())
        {
            StartCoroutine(RespawnWhenAllowed(playerCharacter, respawnSeconds));
        }
    }

    private IEnumerator RespawnWhenAllowed(PlayerCharacter killed, float respawnSeconds)
    {
        yield return new WaitForSeconds(respawnSeconds);
        yield return new WaitUntil(() => respawnLocks.Count == 0);

        // Nothing to do if the dead character was already replaced.
        if (killed && killed == playerCharacter)
        {
            ClientRequestRespawn();
        }
    }

    /// <summary>
    /// Server: the character goes. With bRespawn a new one is spawned at once.
    /// </summary>
    public void ServerDestoryPlayerCharacter(bool bRespawn, bool bRequireNetworkContext)
    {
        if (networkObject == null || !networkObject.IsServer())
        {
            return;
        }

        if (playerCharacter)
        {
            PlayerCharacter destroyed = playerCharacter;
            playerCharacter = null;
            destroyed.networkObject.Destroy();
        }

        if (bRespawn)
        {
            BaseGamemode gamemode = UnitySingleton<GameInstance>.Instance.GetGamemode();
            if (gamemode)
            {
                gamemode.RespawnPlayerCharacter(this, null, bRequireNetworkContext);
            }
        }
    }

    /// <summary>
    /// Owner: asks the server for a new character (at spawn point spawnIndex, -1 for any), unless
    /// respawning is held off here.
    /// </summary>
    public void ClientRequestRespawn(int spawnIndex = -1)
    {
        if (networkObject == null || respawnLocks.Count > 0)
        {
            return;
        }

        networkObject.SendRPC(RPC_SERVER_REQUEST_RESPAWN, RPCRecievers.Server, spawnIndex);
    }

    private void ServerRequestRespawn(HawkNetReader reader, HawkRPCInfo info)
    {
        int spawnIndex = reader.ReadInt32();
        if (info.sender != networkObject.GetOwner() && !info.sender.IsHost)
        {
            return;
        }

        BaseGamemode gamemode = UnitySingleton<GameInstance>.Instance.GetGamemode();
        if (gamemode)
        {
            gamemode.RespawnPlayerCharacter(this, spawnIndex, null);
        }
    }

    /// <summary>
    /// Holds off (bAllowed false) or lets through (true) this machine's respawns for handle.
    /// </summary>
    public void SetAllowedToRespawnLocal(object handle, bool bAllowed = true)
    {
        if (bAllowed)
        {
            respawnLocks.Remove(handle);
        }
        else
        {
            respawnLocks.Add(handle);
        }
    }

    /// <summary>
    /// What the player is: the transform set in place of the character, else the character's hip.
    /// </summary>
    public Transform GetPlayerTransform()
    {
        if (playerTransformOverride)
        {
            return playerTransformOverride;
        }

        return playerCharacter ? playerCharacter.GetPlayerTransform() : null;
    }

    /// <summary>
    /// Stands transform in for the character (a disguise, say) until the next character spawns.
    /// </summary>
    public void SetPlayerTransform(Transform playerTransform)
    {
        playerTransformOverride = playerTransform;
    }

    public GameplayCamera GetGameplayCamera()
    {
        foreach (GameplayCamera gameplayCamera in FindObjectsOfType<GameplayCamera>())
        {
            if (gameplayCamera.GetPlayerController() == this)
            {
                return gameplayCamera;
            }
        }

        return null;
    }

    /// <summary>
    /// What the owner's camera looks at; null is the player.
    /// </summary>
    public CameraFocus GetCurrentCameraFocus()
    {
        return cameraFocus;
    }

    public void SetOwnerCameraFocus(CameraFocus cameraFocus, bool bSmoothed = false, bool bSetGroupMemberFocus = false)
    {
        this.cameraFocus = cameraFocus;
    }

    public void SetOwnerCameraFocusPlayer()
    {
        cameraFocus = null;
    }

    /// <summary>
    /// There is no free camera here.
    /// </summary>
    public bool IsInFreeCam()
    {
        return false;
    }

    public void ShakeCamera(CameraShakeSettings shakeSettings)
    {
        lastCameraShake = shakeSettings;
    }

    public void SetMinimapVisible(bool visible)
    {
        bMinimapVisible = visible;
    }

    public SavePlayerPersistentData GetPlayerPersistentData()
    {
        if (playerPersistentData == null)
        {
            playerPersistentData = new SavePlayerPersistentData();
        }

        return playerPersistentData;
    }

    /// <summary>
    /// Owner: saves these clothes as the player's and puts them on the character.
    /// </summary>
    public void ClientUpdateClothes(PlayerClothesData clothesData)
    {
        GetPlayerPersistentData().CurrentClothes = clothesData;
        ApplySavedClothes();
    }

    /// <summary>
    /// Server: the character is dressed again as the player's save says.
    /// </summary>
    public void ServerRequestLoadSave()
    {
        ApplySavedClothes();
    }

    internal void ApplySavedClothes()
    {
        PlayerClothesData clothes = GetPlayerPersistentData().CurrentClothes;
        if (clothes != null && playerCharacter && playerCharacter.GetPlayerCharacterCustomize())
        {
            playerCharacter.GetPlayerCharacterCustomize().SetClothesData(clothes);
        }
    }

    public PlayerControllerInputManager GetPlayerControllerInputManager()
    {
        return inputManager;
    }

    public PlayerControllerInputHint GetPlayerControllerInputHint()
    {
        return inputHint;
    }

    public PlayerControllerInteractor GetPlayerControllerInteractor()
    {
        return interactor;
    }

    public PlayerControllerUI GetPlayerControllerUI()
    {
        return playerControllerUI;
    }

    public PlayerBasedUI GetPlayerBasedUI()
    {
        return playerControllerUI ? playerControllerUI.GetPlayerBasedUI() : null;
    }

    public PlayerControllerEmployment GetPlayerControllerEmployment()
    {
        return employment;
    }

    public PlayerControllerPet GetPlayerControllerPet()
    {
        return pet;
    }
}
