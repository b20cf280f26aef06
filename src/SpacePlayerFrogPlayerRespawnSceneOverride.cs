/*
 * Picks a respawn point. If the character has a SpacePlayerCharacter that reports a current air
 * mode, a SpacePlayerCharacterSpawnPoint carrying that mode is added to the player object and
 * returned. In all other cases it uses the base choice.
 */
using HawkNetworking;
using UnityEngine;

public class SpacePlayerFrogPlayerRespawnSceneOverride : PlayerFrogPlayerRespawnSceneOverride
{
    public override PlayerCharacterSpawnPoint GetNewSpawnPoint(GameObject player, PlayerCharacter playerCharacter)
    {
        var spacePlayerCharacter = playerCharacter.GetComponent<SpacePlayerCharacter>();
        if (spacePlayerCharacter)
        {
            var spacePlayerCharacterAirMode = spacePlayerCharacter.GetCurrentAirMode();
            if (spacePlayerCharacterAirMode.HasValue)
            {
                // A new component is added on each such respawn.
                var component = player.AddComponent<SpacePlayerCharacterSpawnPoint>();
                if (component)
                {
                    component.SetAirMode(spacePlayerCharacterAirMode.Value);
                }
                return component;
            }

            return base.GetNewSpawnPoint(player, playerCharacter);
        }

        return base.GetNewSpawnPoint(player, playerCharacter);
    }
}
