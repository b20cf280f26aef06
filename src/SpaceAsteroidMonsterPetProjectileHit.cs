/*
 * Reacts to hits from the attached particle system. The first collision event of each hit plays a
 * one-shot sound when its speed lies within a set range. If the struck collider belongs to a
 * locally controlled player, a splat UI is also created on that player's gameplay canvas. Speeds
 * are compared as squares against limits squared in Start, and the collision list and player set
 * are static buffers that are cleared at the start of each call.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Localization.PropertyVariants.TrackedProperties;
using UnityEngine.ResourceManagement.AsyncOperations;

public class SpaceAsteroidMonsterPetProjectileHit : MonoBehaviour
{
    [SerializeField] private AssetReference splatUIPrefab;
    [SerializeField] private float maxVelocityForSound = 10000.0f;
    
    [SerializeField, FMODUnity.EventRef] private string sound;
    [SerializeField] private SoundRoom soundRoom;
    
    private ParticleSystem particleSystem;
    /// <summary>
    /// The sound plays when min² &lt; speed² ≤ max². Example: limits 2 and 10 give 4 and 100, so a
    /// hit at speed 5 (25) plays.
    /// </summary>
    private float minVelocityForSoundSqr;
    private float maxVelocityForSoundSqr;

    /// <summary>
    /// Shared by every instance and cleared at the start of each collision, so nothing carries over
    /// between calls.
    /// </summary>
    private static List<ParticleCollisionEvent> collisionEvents = new List<ParticleCollisionEvent>();
    private static HashSet<PlayerController> splatControllers = new HashSet<PlayerController>();
    
    [SerializeField] private float minVelocityForSound = 0.0f;

    private void Start()
    {
        particleSystem = GetComponent<ParticleSystem>();
        
        maxVelocityForSoundSqr = maxVelocityForSound * maxVelocityForSound;
        minVelocityForSoundSqr = minVelocityForSound * minVelocityForSound;
    }

    private void OnValidate()
    {
        maxVelocityForSoundSqr = maxVelocityForSound * maxVelocityForSound;
    }

    private void OnParticleCollision(GameObject other)
    {
        collisionEvents.Clear();
        splatControllers.Clear();

        // GetCollisionEvents fills the list and returns the count; zero means there is nothing to
        // handle.
        if (particleSystem.GetCollisionEvents(other, collisionEvents) > 0)
        {
            // If we have multiple collisions, just take the first one
            ParticleCollisionEvent collisionEvent = collisionEvents[0];

            float velocitySqr = collisionEvent.velocity.sqrMagnitude;
            
            if (velocitySqr > minVelocityForSoundSqr && velocitySqr <= maxVelocityForSoundSqr)
            {
                WobblySoundRoomManager.PlayOneShot(soundRoom, sound, collisionEvent.intersection);
            }

            // Only display splats for the locally controlled player.
            if (collisionEvent.colliderComponent)
            {
                PlayerCharacter playerCharacter = collisionEvent.colliderComponent.GetComponentInParent<PlayerCharacter>();
                
                if (playerCharacter)
                {
                    PlayerController playerController = playerCharacter.GetPlayerController();

                    if (playerController && playerController.IsLocal())
                    {
                        // We add to hash set to avoid players with multiple colliders creating multiple splats.
                        if (splatControllers.Add(playerController))
                        {
                            PlayerControllerUI playerUI = playerController.GetPlayerControllerUI();
                            // The splat is created only when the player has a UI and the prefab
                            // reference has a valid key.
                            if (playerUI && splatUIPrefab != null && splatUIPrefab.RuntimeKeyIsValid())
                            {
                                playerUI.CreateUIOnGameplayCanvas(splatUIPrefab, x =>
                                {
                                    if (x)
                                    {
                                        x.Show();
                                    }
                                });
                            }
                        }
                    }
                }
            }
        }
    }
}
