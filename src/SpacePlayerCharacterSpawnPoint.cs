/*
 * Spawn point that sets a configured air mode on spawned characters that have a
 * SpacePlayerCharacter component.
 */
using HawkNetworking;
using UnityEngine;

public class SpacePlayerCharacterSpawnPoint : PlayerCharacterSpawnPoint
{
    [SerializeField]
    private SpaceAirMode airMode;

    public override void OnPlayerCharacterSpawned(PlayerCharacter playerCharacter)
    {
        base.OnPlayerCharacterSpawned(playerCharacter);

        SpacePlayerCharacter spacePlayerCharacter = playerCharacter.GetComponent<SpacePlayerCharacter>();
        if (spacePlayerCharacter)
        {
            spacePlayerCharacter.ServerSetAirMode(airMode);
        }
    }

    /// <summary>
    /// Changes the mode for later spawns only; characters already spawned are not updated.
    /// </summary>
    internal void SetAirMode(SpaceAirMode airMode)
    {
        this.airMode = airMode;
    }
}
