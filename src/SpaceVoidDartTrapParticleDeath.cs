/*
 * Kills the player whose body receives particle collision events from the assigned particle
 * system; Unity calls OnParticleCollision for each object those particles hit.
 */
using System.Collections.Generic;
using UnityEngine;

public class SpaceVoidDartTrapParticleDeath : MonoBehaviour
{
    [SerializeField]
    ParticleSystem particleSystem;

    /// <summary>
    /// Created on first use, then reused and cleared on every call so repeated collisions don't
    /// allocate a new list each time.
    /// </summary>
    List<ParticleCollisionEvent> collisionEvents;

    private void OnParticleCollision(GameObject other)
    {
        if (collisionEvents == null)
        {
            collisionEvents = new List<ParticleCollisionEvent>();
        }

        collisionEvents.Clear();
        int numCollisionEvents = particleSystem.GetCollisionEvents(other, collisionEvents);
        // A player is only killed when the system reports at least one collision event for this
        // object.
        if (numCollisionEvents > 0)
        {
            // The hit object may be a child of the body, so the lookup falls back to its parents.
            PlayerBody playerBody = other.GetComponentElseParent<PlayerBody>();
            if (playerBody)
            {
                PlayerCharacter playerCharacter = playerBody.GetPlayerCharacter();
                if (playerCharacter)
                {
                    playerCharacter.Kill(2f);
                }
            }
        }
    }
}
