using System.Collections.Generic;
using HawkNetworking;
using UnityEngine;

/// <summary>
/// An area that watches the player characters in its WobblyPlayerCharacterTrigger on the server:
/// subclasses hear of each character that enters and of each one that dies inside, once per
/// character, in the physics step after it is killed.
/// </summary>
[RequireComponent(typeof(WobblyPlayerCharacterTrigger))]
public class WobblySoundDeathArea : HawkNetworkSubBehaviour
{
    private WobblyPlayerCharacterTrigger area;
    private readonly HashSet<PlayerCharacter> deadCharacters = new HashSet<PlayerCharacter>();

    public override void NetworkStart(HawkNetworkObject networkObject)
    {
        base.NetworkStart(networkObject);

        area = GetComponent<WobblyPlayerCharacterTrigger>();
        area.onServerPlayerEnter += OnServerPlayerEnter;
        area.onServerPlayerExit += OnServerPlayerExit;
    }

    protected virtual void OnServerPlayerEnter(PlayerCharacter playerCharacter)
    {
    }

    protected virtual void OnServerPlayerCharacterKilled(PlayerCharacter character)
    {
    }

    private void OnServerPlayerExit(PlayerCharacter playerCharacter)
    {
        deadCharacters.Remove(playerCharacter);
    }

    private void FixedUpdate()
    {
        if (!area || networkObject == null || !networkObject.IsServer())
        {
            return;
        }

        foreach (PlayerCharacter playerCharacter in area.GetOverlappingPlayers())
        {
            if (playerCharacter && playerCharacter.IsDead() && deadCharacters.Add(playerCharacter))
            {
                OnServerPlayerCharacterKilled(playerCharacter);
            }
        }
    }
}
