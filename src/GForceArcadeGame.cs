using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using FMODUnity;
using FMOD.Studio;
using HawkNetworking;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Object = UnityEngine.Object;

public class GForceArcadeGame : HawkNetworkBehaviour
{
    /// <summary>
    /// Holds the message IDs that RegisterRPCs gets from the network object; every send and
    /// ClearBuffered call in this class uses these values.
    /// </summary>
    private byte RPC_SERVER_REQUEST_ENTER;
    private byte RPC_SERVER_REQUEST_EXIT;
    private byte RPC_CLIENT_ENTERED_EXITED;
    private byte RPC_CLIENT_ENTERED;
    private byte RPC_CLIENT_EXITED;
    private byte RPC_CLIENT_UPDATE_SPEED;
    private byte RPC_CLIENT_UPDATE_SCORE;
    
    [SerializeField] private PlayerCharacterSpawnPoint spawnPoint;
    
    [SerializeField] private Animator animator;
    [SerializeField] private CharacterCustomize npcCustomize;
    [SerializeField] private ActionInteractBasic actionInteract;
    [SerializeField] private CameraFocus cameraFocus;

    [SerializeField] private AssetReference uiPrefab;

    [SerializeField] private TextMeshPro scoreText;

    [SerializeField, EventRef] private string sound;
    [SerializeField, EventRef] private string counterOnshot;
    [SerializeField] private SoundRoomData soundRoom;
    /// <summary>
    /// The rider as the server knows it. Only the server path sets it, so on other peers it stays
    /// null.
    /// </summary>
    private PlayerController currentController;

    /// <summary>
    /// Replicated occupied flag, written only by ClientEnterExited. It both blocks
    /// ServerRequestEnter and disables interaction.
    /// </summary>
    private bool bOccupied;
    /// <summary>
    /// Timestep of the newest occupied-state message applied; older messages are dropped so a late
    /// enter cannot undo a newer exit.
    /// </summary>
    private ulong occupiedTimestep;
    
    /// <summary>
    /// FMOD loop started in NetworkStart. It stays invalid when no sound is set, which is why each
    /// use checks isValid.
    /// </summary>
    private EventInstance instance;

    /// <summary>
    /// Set and cleared by animation events rather than by the network state; IsInGameState reports
    /// it.
    /// </summary>
    private bool bInGameState;

    /// <summary>
    /// UI per local player, created on entry; a null value marks a load that is still in flight.
    /// </summary>
    private Dictionary<PlayerController, UIGForceArcadeGame> uiInstances;

    protected override void RegisterRPCs(HawkNetworkObject networkObject)
    {
        base.RegisterRPCs(networkObject);
        
        RPC_SERVER_REQUEST_ENTER = networkObject.RegisterRPC(ServerRequestEnter);
        RPC_SERVER_REQUEST_EXIT = networkObject.RegisterRPC(ServerRequestExit);
        // The three state RPCs sent to clients accept only the server as sender; speed and score
        // use ValidateClientUpdateSpeed instead.
        RPC_CLIENT_ENTERED_EXITED = networkObject.RegisterRPC(ClientEnterExited, RPCValidateMask.Server);
        RPC_CLIENT_ENTERED = networkObject.RegisterRPC(ClientEntered, RPCValidateMask.Server);
        RPC_CLIENT_EXITED = networkObject.RegisterRPC(ClientExited, RPCValidateMask.Server);
        RPC_CLIENT_UPDATE_SPEED = networkObject.RegisterRPC(ClientUpdateSpeed, ValidateClientUpdateSpeed);
        RPC_CLIENT_UPDATE_SCORE = networkObject.RegisterRPC(ClientUpdateScore, ValidateClientUpdateSpeed);
    }

    protected override void NetworkStart(HawkNetworkObject networkObject)
    {
        base.NetworkStart(networkObject);
        
        // Interaction only asks the server to enter, and IsAllowedToInteract gates it on the
        // replicated occupied flag.
        actionInteract.onInteract += OnInteract;
        actionInteract.isAllowedToInteract.AddCallback(IsAllowedToInteract);

        if (!string.IsNullOrEmpty(sound))
        {
            // Starts the looping sound once at this object's position. Its GForce parameter later
            // follows speed and occupancy.
            instance = WobblySoundRoomManager.CreateInstance(soundRoom, sound, 1.0f);
            instance.set3DAttributes(RuntimeUtils.To3DAttributes(transform.position));
            instance.start();
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        
        if (instance.isValid())
        {
            instance.stop(STOP_MODE.ALLOWFADEOUT);
            WobblySoundRoomManager.ReleaseInstance(soundRoom, instance);
        }

        // On the server this unhooks the rider, sends them the exit message and hides the NPC. It
        // skips the broadcast, respawn and animator reset that ServerPlayerExited does.
        if (networkObject != null && networkObject.IsServer())
        {
            if (currentController)
            {
                OnServerPlayerExited(currentController);
            }
        }

        // Releases any UI this client still holds; null entries are pending loads and are skipped.
        if (uiInstances != null)
        {
            foreach (KeyValuePair<PlayerController, UIGForceArcadeGame> instance in uiInstances)
            {
                if (instance.Value)
                {
                    Addressables.ReleaseInstance(instance.Value.gameObject);
                }
            }
        }
        
        uiInstances = null;
    }

    private void OnInteract(PlayerController controller)
    {
        if (networkObject != null)
        {
            // Sends only the player's network ID; the server decides whether entry is possible.
            networkObject.SendRPC(RPC_SERVER_REQUEST_ENTER, RPCRecievers.Server, controller.networkObject.GetNetworkID());
        }
    }

    public void ClientRequestExit(PlayerController controller)
    {
        if (networkObject == null)
        {
            return;
        }

        if (!controller)
        {
            return;
        }
        
        // The server acts on this only when the ID matches its current rider.
        networkObject.SendRPC(RPC_SERVER_REQUEST_EXIT, RPCRecievers.Server, controller.networkObject.GetNetworkID());
    }

    public void ClientSendSpeed(float speed)
    {
        if (networkObject == null)
        {
            return;
        }
        
        // Sent unreliably to the object's owner, where ValidateClientUpdateSpeed accepts it only
        // from the host or from the rider's owner.
        networkObject.SendRPCUnreliable(RPC_CLIENT_UPDATE_SPEED, RPCRecievers.Owner, speed);
    }

    public void ClientSendScore(int score)
    {
        if (networkObject == null)
        {
            return;
        }
        
        // Updates the text locally before sending, so the sender's own display does not wait for
        // the message.
        if (scoreText)
        {
            scoreText.text = score.ToString();
        }
            
        // A zero score, such as the reset on entry, plays no counter sound.
        if (!string.IsNullOrEmpty(counterOnshot) && score > 0)
        {
            WobblySoundRoomManager.PlayOneShot(soundRoom, counterOnshot, transform.position);
        }
        
        networkObject.SendRPCUnreliable(RPC_CLIENT_UPDATE_SCORE, RPCRecievers.Owner, score);
    }

    private void OnServerPlayerEntered(PlayerController controller)
    {
        // Claims the machine first, so a second enter request is refused even before the occupied
        // flag has been applied.
        currentController = controller;
        
        // Reset score.
        ClientSendScore(0);
        
        // Hooked so that the rider's destruction ends the session; OnServerPlayerExited unhooks it
        // again.
        controller.onPlayerDestroyed += OnPlayerDestroyed;

        // Only the rider's owner receives this, and on that machine it creates the UI.
        networkObject.SendRPC(RPC_CLIENT_ENTERED, controller.networkObject.GetOwner(), controller.networkObject.GetNetworkID());

        PlayerCharacter playerCharacter = controller.GetPlayerCharacter();

        if (playerCharacter)
        {
            CharacterCustomize playerCharacterCustomize = playerCharacter.GetPlayerCharacterCustomize();
            // Copies the rider's clothes onto the NPC, shows the NPC and fake-hides the real
            // character, so the NPC appears in the player's place.
            if (playerCharacterCustomize && npcCustomize)
            {
                npcCustomize.SetClothesData(playerCharacterCustomize.GetClothesData());
                VanishComponent.SetVisible(npcCustomize.gameObject, true);
                
                PlayerCharacter.FakeHide(playerCharacter, transform, false);
            }
        }
        
        if (cameraFocus)
        {
            controller.SetOwnerCameraFocus(cameraFocus, true);
        }

        // Broadcasts occupied = true stamped with the server timestep. ServerPlayerExited later
        // calls ClearBuffered for this RPC after sending the false state.
        networkObject.SendRPC(RPC_CLIENT_ENTERED_EXITED, true, RPCRecievers.All, HawkNetworkManager.DefaultInstance.GetTimestep(), true);
    }

    private void OnServerPlayerExited(PlayerController controller)
    {
        // Unhooking here keeps a later destruction of this player from ending the next rider's
        // session.
        controller.onPlayerDestroyed -= OnPlayerDestroyed;
        
        networkObject.SendRPC(RPC_CLIENT_EXITED, controller.networkObject.GetOwner(), controller.networkObject.GetNetworkID());
        
        if (npcCustomize)
        {
            VanishComponent.SetVisible(npcCustomize.gameObject, false);
        }

        currentController = null;
    }

    /// <summary>
    /// The handler is only subscribed for the current rider, so it exits currentController without
    /// checking its arguments.
    /// </summary>
    private void OnPlayerDestroyed(PlayerController playerController, PlayerCharacter playerCharacter)
    {
        if (currentController)
        {
            ServerPlayerExited(currentController);
        }
    }

    private void ServerPlayerExited(PlayerController playerController)
    {
        // Ignores anyone but the current rider, which also makes a repeated exit a no-op once
        // currentController is cleared.
        if (playerController != currentController)
        {
            return;
        }

        if (networkObject == null || !networkObject.IsServer())
        {
            return;
        }
        
        // The false state is sent and the buffered copies cleared before the server state is
        // reset.
        networkObject.SendRPC(RPC_CLIENT_ENTERED_EXITED, RPCRecievers.All, HawkNetworkManager.DefaultInstance.GetTimestep(), false);
        networkObject.ClearBuffered(RPC_CLIENT_ENTERED_EXITED);

        OnServerPlayerExited(currentController);

        // After 0.1 s the owner receives speed -1, the same GForce value ClientEnterExited uses
        // when the machine is free.
        StartCoroutine(ResetAnimator());

        if (spawnPoint)
        {
            // Respawn happens only when a spawn point is set and a gamemode exists.
            BaseGamemode gamemode = UnitySingleton<GameInstance>.Instance.GetGamemode();
            if (gamemode)
            {
                gamemode.RespawnPlayerCharacter(playerController, spawnPoint);
            }
        }
    }

    /// <summary>
    /// Called from animation events, so bInGameState follows the animator rather than the network
    /// flag.
    /// </summary>
    private void AnimationEvent_EnteredGameState()
    {
        bInGameState = true;
    }
    
    private void AnimationEvent_ExitedGameState()
    {
        bInGameState = false;
    }

    private IEnumerator ResetAnimator()
    {
        yield return new WaitForSeconds(0.1f);
        
        if (networkObject != null)
        {
            // The -1 goes through ClientUpdateSpeed to both the animator Speed and the sound
            // parameter.
            networkObject.SendRPC(RPC_CLIENT_UPDATE_SPEED, RPCRecievers.Owner, -1.0f);
        }
    }

    private bool ValidateClientUpdateSpeed(HawkRPCValidateInfo validateInfo)
    {
        if (validateInfo.sender.IsHost)
        {
            return true;
        }
        
        // Any other sender must own the current rider; with no rider, every non-host message is
        // refused.
        if (!currentController)
        {
            return false;
        }

        return currentController.networkObject.GetOwner() == validateInfo.sender;
    }

    private void ClientUpdateSpeed(HawkNetReader reader, HawkRPCInfo info)
    {
        float speed = reader.ReadSingle();

        if (animator)
        {
            animator.SetFloat("Speed", speed);
        }

        if (instance.isValid())
        {
            instance.setParameterByName("GForce", speed);
        }
    }

    private void ClientEntered(HawkNetReader reader, HawkRPCInfo info)
    {
        PlayerController controller = UnitySingleton<GameInstance>.Instance.GetPlayerControllerByNetworkID(reader.ReadUInt32());
        // Only the rider's own machine builds the UI; other peers ignore the message.
        if (controller && controller.IsLocal())
        {
            if (uiInstances == null)
            {
                uiInstances = new Dictionary<PlayerController, UIGForceArcadeGame>();
            }
            
            if (uiPrefab != null && uiPrefab.RuntimeKeyIsValid())
            {
                PlayerControllerUI playerControllerUI = controller.GetPlayerControllerUI();
                if (playerControllerUI)
                {
                    // Reserves the slot with null before the asynchronous load, so the callback
                    // can tell whether the session is still open.
                    uiInstances[controller] = null;
                    
                    playerControllerUI.CreateUIOnGameplayCanvas(uiPrefab, x =>
                    {
                        if (x)
                        {
                            UIGForceArcadeGame gForceArcadeGame = x.GetComponent<UIGForceArcadeGame>();
                            UIGForceArcadeGame instance;
                            // Keeps the loaded UI only if the slot still exists and is empty.
                            // Example: if ClientExited removed the entry before the load finished,
                            // TryGetValue fails and the new object is released instead of shown.
                            if (gForceArcadeGame && uiInstances.TryGetValue(controller, out instance) && !instance)
                            {
                                uiInstances[controller] = gForceArcadeGame;
                                gForceArcadeGame.Show(this);
                            }
                            else
                            {
                                Addressables.ReleaseInstance(x.gameObject);
                            }
                        }
                    });
                }
            }
        }
    }

    private void ClientExited(HawkNetReader reader, HawkRPCInfo info)
    {
        PlayerController controller = UnitySingleton<GameInstance>.Instance.GetPlayerControllerByNetworkID(reader.ReadUInt32());

        UIGForceArcadeGame gForceArcadeGameInstance;
        if (controller && uiInstances != null && uiInstances.TryGetValue(controller, out gForceArcadeGameInstance))
        {
            if (gForceArcadeGameInstance)
            {
                gForceArcadeGameInstance.Hide();
                Addressables.ReleaseInstance(gForceArcadeGameInstance.gameObject);
            }
            
            // Removing the entry even while it is still null cancels a pending load, whose
            // callback then releases its object.
            uiInstances.Remove(controller);
        }
    }

    private void ServerRequestExit(HawkNetReader reader, HawkRPCInfo info)
    {
        PlayerController playerController = UnitySingleton<GameInstance>.Instance.GetPlayerControllerByNetworkID(reader.ReadUInt32());
        if (playerController)
        {
            // ServerPlayerExited ignores anyone but the current rider, so a request naming another
            // player does nothing.
            ServerPlayerExited(playerController);
        }
    }

    private void ServerRequestEnter(HawkNetReader reader, HawkRPCInfo info)
    {
        // Entry is refused if either the replicated flag or the server's own rider says the
        // machine is taken; the second check covers the time before the flag is applied.
        if (bOccupied)
        {
            return;
        }

        if (currentController)
        {
            return;
        }
        
        PlayerController playerController = UnitySingleton<GameInstance>.Instance.GetPlayerControllerByNetworkID(reader.ReadUInt32());
        if (playerController)
        {
            OnServerPlayerEntered(playerController);
        }
    }

    private void ClientEnterExited(HawkNetReader reader, HawkRPCInfo info)
    {
        ulong timestep = reader.ReadUInt64();
        // Drops messages older than the last one applied, while equal timesteps still pass.
        // Example: with 120 stored, a delayed enter stamped 100 is ignored and the machine stays
        // free.
        if (occupiedTimestep > timestep)
        {
            return;
        }
        
        occupiedTimestep = timestep;
        
        bOccupied = reader.ReadBoolean();

        // GForce is 0 while occupied and -1 when free, and bPlaying mirrors the flag.
        if (bOccupied)
        {
            if (instance.isValid())
            {
                instance.setParameterByName("GForce", 0.0f);
            }
        }
        else
        {
            if (instance.isValid())
            {
                instance.setParameterByName("GForce", -1.0f);   
            }
        }

        if (animator)
        {
            animator.SetBool("bPlaying", bOccupied);
        }
    }

    private void ClientUpdateScore(HawkNetReader reader, HawkRPCInfo info)
    {
        // A peer that holds any UI entry, which only the rider's machine creates, ignores this
        // message without reading the score.
        if (uiInstances is { Count: > 0 })
        {
            return;
        }

        int score = reader.ReadInt32();

        if (scoreText)
        {
            scoreText.text = score.ToString();
        }
    }

    private bool IsAllowedToInteract(PlayerController controller)
    {
        // Reads the replicated flag, so every peer refuses interaction while the machine is
        // occupied.
        return !bOccupied;
    }

    public bool IsInGameState()
    {
        return bInGameState;
    }
}
