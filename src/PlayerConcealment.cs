/*
 * Hides a player inside a networked object and lets them turn back. The server picks a controller
 * in ServerAssignPlayerController and broadcasts it, and each client then binds it in
 * OnControllerAssigned. Binding shows a turn-back hint to the local player and moves the camera
 * onto this object, and on the server it hides the player's character and subscribes to controller
 * events. A turn-back request, from the hint, from entering water or from another component, goes
 * to the server. The server respawns the character here and plays the reappear effect on every
 * peer, and when the character spawns for that controller this object is destroyed.
 */
using HawkNetworking;
using Rewired;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Localization;

public class PlayerConcealment : HawkNetworkBehaviour, IWaterInteract, IDestroyCallback
{
    /// <summary>
    /// Fired once from OnDestroy and then set to null, so later Add/RemoveDestroyCallback calls do
    /// nothing.
    /// </summary>
    private HawkAction<IDestroyCallback> destroyCallback = new HawkAction<IDestroyCallback>();

    /// <summary>
    /// RPC ids are assigned in RegisterRPCs and used for every SendRPC below.
    /// </summary>
    byte RPC_CLIENT_ASSIGN_CONTROLLER;
    byte RPC_SERVER_REQUEST_TURN_BACK;

    byte RPC_CLIENT_HIDE_PLAYER_NAME;
    byte RPC_CLIENT_PLAY_REAPPEAR_PLAYER;

    [SerializeField]
    private LocalizedString turnBackText;

    [SerializeField]
    private BaseParticle reappearPlayerFX;

    private PlayerController playerController;

    protected override void RegisterRPCs(HawkNetworkObject networkObject)
    {
        base.RegisterRPCs(networkObject);
        RPC_CLIENT_ASSIGN_CONTROLLER = networkObject.RegisterRPC(ClientAssignController, RPCValidateMask.Server);
        RPC_SERVER_REQUEST_TURN_BACK = networkObject.RegisterRPC(ServerRequestTurnBack);
        RPC_CLIENT_PLAY_REAPPEAR_PLAYER = networkObject.RegisterRPC(ClientPlayReappearPlayer);
        RPC_CLIENT_HIDE_PLAYER_NAME = networkObject.RegisterRPC(ClientHidePlayerName, RPCValidateMask.Server);


    }

    protected override void NetworkStart(HawkNetworkObject networkObject)
    {
        base.NetworkStart(networkObject);

    }

    /// <summary>
    /// Only the server may assign, and only once: a null controller, or a controller already bound
    /// on this instance, is ignored.
    /// </summary>
    public void ServerAssignPlayerController(PlayerController playerController)
    {
        if (networkObject == null || !networkObject.IsServer())
        {
            return;
        }

        if (!playerController)
        {
            return;
        }

        if (this.playerController)
        {
            return;
        }

        //Start after a delay, to allow time for fixed joints to be set up.
        StartCoroutine(AssignPlayerControllerWithDelay());

        // After 0.2 seconds the controller's player transform is pointed at this object, or this
        // object vanishes if the controller was destroyed during the wait.
        IEnumerator AssignPlayerControllerWithDelay()
        {

            yield return new WaitForSeconds(0.2f);
            if (playerController)
            {
                playerController.SetPlayerTransform(transform);
            }
            else
            {
                VanishComponent.VanishAndDestroy(gameObject);
            }


        }

        // Sent right away, before the delayed coroutine runs; clients resolve the controller from
        // its network ID in ClientAssignController.
        networkObject.SendRPC(RPC_CLIENT_ASSIGN_CONTROLLER, true, RPCRecievers.All, playerController.networkObject.GetNetworkID()); ;
    }

    public void ClientRequestTurnBack()
    {
        if (networkObject == null)
        {
            return;
        }

        networkObject.SendRPC(RPC_SERVER_REQUEST_TURN_BACK, RPCRecievers.Server);

    }

    private void SetInputHintVisible(bool bVisible)
    {
        // Only the local player of the bound controller gets the hint, so remote peers skip both
        // adding and removing it.
        if (playerController && playerController.IsLocal())
        {
            PlayerControllerInputHint inputHint = playerController.GetPlayerControllerInputHint();
            if (inputHint)
            {
                if (bVisible)
                {
                    inputHint.AddHint(this, "Character_Special_02", turnBackText.GetLocalizedString(), OnAction);
                }
                else
                {
                    inputHint.RemoveHint(this, "Character_Special_02");
                }
            }
        }
    }

    /// <summary>
    /// Called by the input hint each time it is checked; a button press on the hint's action hides
    /// the hint first, so the request is sent only once per press.
    /// </summary>
    private void OnAction(InputHintData hintData, Player player)
    {
        if (player.GetButtonDown(hintData.actionName))
        {
            SetInputHintVisible(false);
            ClientRequestTurnBack();
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        // Undoes the controller bindings before the destroy callbacks run.
        if (playerController)
        {
            OnControllerUnassigned(playerController);
        }

        destroyCallback.Invoke(this);
        destroyCallback = null;
    }

    private void OnControllerAssigned(PlayerController playerController)
    {

        // Binds once: a second assignment, or a null controller, leaves the current binding as it
        // is.
        if (this.playerController)
        {
            return;
        }

        if (!playerController)
        {
            return;
        }

        this.playerController = playerController;

        SetInputHintVisible(true);

        if (playerController.IsLocal())
        {
            CameraFocus cameraFocus = GetComponent<CameraFocus>();
            if (cameraFocus)
            {
                playerController.SetOwnerCameraFocus(cameraFocus, true);
            }

            // The local player's normal interact action is turned off while concealed and turned
            // back on in OnControllerUnassigned.
            playerController.GetPlayerControllerInteractor().SetActionInteractEnabled(this, false);

        }

        // Server-only subscriptions: the controller's destruction makes this object vanish, and a
        // server spawn of its character destroys this object.
        if (networkObject.IsServer())
        {
            playerController.onDestroy.AddCallback(OnPlayerControllerDestroyed);

            playerController.onServerPlayerSpawned += OnServerPlayerCharacterSpawned;

            var characterPlayer = playerController.GetPlayerCharacter();
            if (characterPlayer)
            {
                networkObject.SendRPC(RPC_CLIENT_HIDE_PLAYER_NAME, true, RPCRecievers.All, characterPlayer.networkObject.GetNetworkID()); ;
                // The name is hidden on every peer through the RPC, and the server itself then
                // calls FakeHide on the character.
                PlayerCharacter.FakeHide(characterPlayer, transform, false);
            }

        }

    }

    private void OnControllerUnassigned(PlayerController playerController)
    {

        if (!playerController)
        {
            return;
        }

        SetInputHintVisible(false);

        // Removes the same subscriptions that OnControllerAssigned added on the server.
        if (networkObject.IsServer())
        {
            playerController.onDestroy.RemoveCallback(OnPlayerControllerDestroyed);

            playerController.onServerPlayerSpawned -= OnServerPlayerCharacterSpawned;
        }

        if (playerController.IsLocal())
        {
            playerController.GetPlayerControllerInteractor().SetActionInteractEnabled(this, true);
        }


    }

    private void OnPlayerControllerDestroyed(HawkNetworkBehaviour networkBehaviour)
    {

        if (networkObject != null && gameObject)
        {
            VanishComponent.VanishAndDestroy(gameObject);
        }

    }

    /// <summary>
    /// Fires when the server spawns a character for the bound controller, so a completed turn-back
    /// removes the concealment object everywhere.
    /// </summary>
    private void OnServerPlayerCharacterSpawned(PlayerController controller, PlayerCharacter character)
    {
        networkObject.Destroy();
    }

    public void AddDestroyCallback(Action<IDestroyCallback> callback)
    {
        destroyCallback?.AddCallback(callback);
    }

    public void RemoveDestroyCallback(Action<IDestroyCallback> callback)
    {
        destroyCallback?.RemoveCallback(callback);
    }


    /// <summary>
    /// Entering any water counts as a turn-back request; the other water events do nothing.
    /// </summary>
    public void OnEnteredWater(Water water, Collider collider)
    {
        ClientRequestTurnBack();
    }

    public void OnExitedWater(Water water, Collider collider)
    {

    }

    public void OnEnteredWaterMask(WaterMask waterMask, Collider collider)
    {

    }

    public void OnExitedWaterMask(WaterMask waterMask, Collider collider)
    {

    }


    private void ClientHidePlayerName(HawkNetReader reader, HawkRPCInfo info)
    {
        // Unity cannot start coroutines on an inactive object, so an inactive object skips the
        // name hide.
        if(gameObject.activeInHierarchy)
        {
            // Waits until the character with the sent network ID exists on this peer, then hides
            // its name.
            StartCoroutine(NetworkCoroutine.WaitUntillNetworkObjectAvaliable(reader.ReadUInt32(), (PlayerCharacter characterPlayer) =>
            {

                if (characterPlayer)
                {
                    characterPlayer.SetCharacterNameVisible(false);
                }


            }));
        }

        
    }


    void ClientPlayReappearPlayer(HawkNetReader reader, HawkRPCInfo info)
    {
        if (reappearPlayerFX)
        {
            UnitySingleton<ParticleManager>.Instance.PopPlayPush(reappearPlayerFX, transform.position,  transform.rotation, 1f, SoundRoom.Default);

        }
    }

    void ServerRequestTurnBack(HawkNetReader reader, HawkRPCInfo info)
    {
        if (playerController)
        {
            // Only the owner of the bound controller or the host may trigger a turn-back; requests
            // from other peers are dropped.
            if (info.sender == playerController.networkObject.GetOwner() || info.sender.IsHost)
            {
                BaseGamemode gamemode = UnitySingleton<GameInstance>.Instance.GetGamemode();

                if (gamemode)
                {
                    // A one-second WorldKeepChunkLoadedLock is placed at this position, around the
                    // respawn.
                    GameObject temp = new GameObject("Keep Area Loaded Temp");
                    temp.transform.position = transform.position;
                    temp.AddComponent<WorldKeepChunkLoadedLock>();

                    GameObject.Destroy(temp, 1f);

                    PlayerCharacterSpawnPoint spawnPoint;

                    PlayerFrogPlayerRespawnSceneOverride respawnSceneOverride = FindObjectOfType<PlayerFrogPlayerRespawnSceneOverride>();

                    // A scene-wide respawn override supplies the spawn point when one exists and
                    // the controller has a character; otherwise a spawn point is added to this
                    // object, so the player reappears here.
                    if (respawnSceneOverride && playerController.GetPlayerCharacter())
                    { spawnPoint = respawnSceneOverride.GetNewSpawnPoint(gameObject, playerController.GetPlayerCharacter()); }
                    else
                    {
                        spawnPoint = gameObject.AddComponent<PlayerCharacterSpawnPoint>();
                    }

                    gamemode.RespawnPlayerCharacter(playerController, spawnPoint, true);

                    // Every peer plays the reappear effect at this object's position.
                    networkObject.SendRPC(RPC_CLIENT_PLAY_REAPPEAR_PLAYER, RPCRecievers.All);

                }
            }
        }
    }

    private void ClientAssignController(HawkNetReader reader, HawkRPCInfo info)
    {
        //Wait until the network object has been avaliable, and then attempt to assign the player controller.

        uint networkID = reader.ReadUInt32();
        StartCoroutine(NetworkCoroutine.WaitUntillNetworkObjectAvaliable(networkID, (PlayerController x) =>
        {

            if (x)
            {
                OnControllerAssigned(x);
            }
            else
            {
                // If the controller never resolves, only the server removes the object, so clients
                // do not destroy it on their own.
                if (networkObject != null && networkObject.IsServer())
                {
                    VanishComponent.VanishAndDestroy(gameObject);
                }

            }

        }));
    }

    public PlayerController GetPlayerController()
    {
        return playerController;
    }

    public GameObject GetGameObject()
    {
        return gameObject;
    }
}
