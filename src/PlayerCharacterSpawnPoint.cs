using UnityEngine;

/// <summary>
/// Where the gamemode puts a character it spawns: at this transform, facing its way. Subclasses
/// act on the character once it is there.
/// </summary>
public class PlayerCharacterSpawnPoint : MonoBehaviour
{
    public Transform GetSpawnTransform()
    {
        return transform;
    }

    public virtual void OnPlayerCharacterSpawned(PlayerCharacter playerCharacter)
    {
    }
}
