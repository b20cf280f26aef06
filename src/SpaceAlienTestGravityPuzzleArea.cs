/*
 * Adds particle effects to a death area for characters that die and then reappear inside it. On a
 * server-side kill, it records the time for that player, disables the character's VanishComponent
 * and tells all clients to play the death effect at the feet position and hip rotation. If that
 * player's character enters within 0.1 seconds of the recorded death, clients play the spawn
 * effect. The record is dropped on that player's next entry either way.
 */
using HawkNetworking;
using System.Collections.Generic;
using UnityEngine;

public class SpaceAlienTestGravityPuzzleArea : WobblySoundDeathArea
{
    byte RPC_CLIENT_PLAY_DEATHFX;
    byte RPC_CLIENT_PLAY_SPAWNFX;

    [SerializeField]
    BaseParticle deathCharacterFXPrefab;
    [SerializeField]
    BaseParticle spawnedCharacterFXPrefab;

    /// <summary>
    /// Death time per player; the dictionary is created on the first kill, and an entry is removed
    /// when that player next enters.
    /// </summary>
    Dictionary<PlayerController, float> timeSinceCharacterDied;

    public override void RegisterRPCs(HawkNetworking.HawkNetworkObject networkObject)
    {
        base.RegisterRPCs(networkObject);

        RPC_CLIENT_PLAY_DEATHFX = networkObject.RegisterRPC(ClientPlayDeathFX, RPCValidateMask.Server);
        RPC_CLIENT_PLAY_SPAWNFX = networkObject.RegisterRPC(ClientPlaySpawnFX, RPCValidateMask.Server);
    }

    protected override void OnServerPlayerEnter(PlayerCharacter playerCharacter)
    {
        base.OnServerPlayerEnter(playerCharacter);

        if(timeSinceCharacterDied != null && timeSinceCharacterDied.TryGetValue(playerCharacter.GetPlayerController(), out var startTime))
        {
            // Example: a player killed at 10.00 who enters at 10.05 gets the spawn effect;
            // entering at 10.20 gets none, though the entry is still cleared.
            if(Time.time - startTime < 0.1f)
            {
                var playerCharacterMovement = playerCharacter.GetPlayerCharacterMovement();
                if (playerCharacterMovement)
                {
                    networkObject.SendRPC(RPC_CLIENT_PLAY_SPAWNFX, RPCRecievers.AllClients, playerCharacterMovement.GetCenterFeetPosition(), playerCharacterMovement.GetHipRigidbody().rotation);
                }
            }

            timeSinceCharacterDied.Remove(playerCharacter.GetPlayerController());
        }
    }

    protected override void OnServerPlayerCharacterKilled(PlayerCharacter character)
    {
        base.OnServerPlayerCharacterKilled(character);

        var player = character.GetPlayerController();
        // A character without a controller still gets the death effect but is not tracked for the
        // spawn effect.
        if (player)
        {
            if (timeSinceCharacterDied == null)
            {
                timeSinceCharacterDied = new Dictionary<PlayerController, float>();
            }
            timeSinceCharacterDied[player] = Time.time;
        }

        var playerCharacterMovement = character.GetPlayerCharacterMovement();

        VanishComponent vanishComponent = character.GetComponentInChildren<VanishComponent>();
        if (vanishComponent)
        {
            vanishComponent.enabled = false;
        }

        if (playerCharacterMovement)
        {
            networkObject.SendRPC(RPC_CLIENT_PLAY_DEATHFX, RPCRecievers.AllClients, playerCharacterMovement.GetCenterFeetPosition(), playerCharacterMovement.GetHipRigidbody().rotation);
        }
    }

    /// <summary>
    /// Runs on each client; nothing plays if no death effect prefab is assigned.
    /// </summary>
    private void ClientPlayDeathFX(HawkNetworking.HawkNetReader reader, HawkNetworking.HawkRPCInfo info)
    {
        var position = reader.ReadVector3();
        var rotation = reader.ReadQuaternion();

        if (deathCharacterFXPrefab)
        {
            UnitySingleton<ParticleManager>.Instance.PopPlayPush(deathCharacterFXPrefab, position, rotation, 1f, SoundRoom.MusicWorldMap);
        }
    }

    private void ClientPlaySpawnFX(HawkNetworking.HawkNetReader reader, HawkNetworking.HawkRPCInfo info)
    {
        var position = reader.ReadVector3();
        var rotation = reader.ReadQuaternion();

        if (spawnedCharacterFXPrefab)
        {
            UnitySingleton<ParticleManager>.Instance.PopPlayPush(spawnedCharacterFXPrefab, position, rotation, 1f, SoundRoom.MusicWorldMap);
        }
    }
}
