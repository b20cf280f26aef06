/*
 * Spawn point that also pushes spawned characters with a force set relative to the spawn
 * transform.
 */
using UnityEngine;

public class SpacePlayerCharacterSpawnPointForce : SpacePlayerCharacterSpawnPoint
{
    [SerializeField]
    private Vector3 relativeForce;
    [SerializeField]
    private ForceMode forceMode;

    public override void OnPlayerCharacterSpawned(PlayerCharacter playerCharacter)
    {
        base.OnPlayerCharacterSpawned(playerCharacter);

        if (playerCharacter == null)
            return;
        PlayerCharacterMovement movement = playerCharacter.GetPlayerCharacterMovement();
        if (movement == null)
            return;
        // TransformVector applies the spawn rotation and scale, e.g. (0,0,10) with the spawn
        // facing world +X at unit scale gives (10,0,0).
        movement.AddForceToBody(
            GetSpawnTransform().TransformVector(relativeForce), forceMode);
    }
}
