using UnityEngine;

/// <summary>
/// Placed in a scene to say where a player who turns back from a disguise comes back: at
/// spawnPoint when one is set, else where the player is.
/// </summary>
public class PlayerFrogPlayerRespawnSceneOverride : MonoBehaviour
{
    [SerializeField]
    private PlayerCharacterSpawnPoint spawnPoint;

    public virtual PlayerCharacterSpawnPoint GetNewSpawnPoint(GameObject player, PlayerCharacter playerCharacter)
    {
        if (spawnPoint)
        {
            return spawnPoint;
        }

        return player.AddComponent<PlayerCharacterSpawnPoint>();
    }
}
