/*
 * Plays the character's FMOD sounds at the point between its feet and raises an event after each
 * one so listeners can react. Footsteps go through PlayStepOneShot, which creates, places, starts
 * and releases an event instance and passes that instance on. Jumps and big landings go through
 * PlayOneShot, which picks the event path from the enum.
 */
using System;
using FMOD.Studio;
using FMODUnity;
using UnityEngine;

/// <summary>
/// The character's sounds, each reported to listeners as it plays: footsteps (from walking) and
/// one-shots (a jump, a big landing).
/// </summary>
public class PlayerCharacterSound : MonoBehaviour
{
    public enum PlayerSoundEvent
    {
        Footstep,
        Jump,
        OnLandedBig
    }

    [SerializeField]
    private string footstepEvent = "event:/Player/Footstep";

    [SerializeField]
    private string jumpEvent = "event:/Player/Jump";

    [SerializeField]
    private string landedBigEvent = "event:/Player/LandedBig";

    public event Action<PlayerCharacter, PlayerSoundEvent> onPlayOneShot;
    /// <summary>
    /// Raised only by PlayStepOneShot; onPlayOneShot is never raised for these footsteps.
    /// </summary>
    public event Action<PlayerCharacter, EventInstance, PlayerSoundEvent> onPlayStepOneShot;

    private PlayerCharacter playerCharacter;

    // Looked up when first needed: the character adds this component before itself.
    private PlayerCharacter Character
    {
        get
        {
            if (!playerCharacter)
            {
                playerCharacter = GetComponent<PlayerCharacter>();
            }

            return playerCharacter;
        }
    }

    public void PlayStepOneShot()
    {
        EventInstance eventInstance = RuntimeManager.CreateInstance(footstepEvent);
        eventInstance.set3DAttributes(RuntimeUtils.To3DAttributes(Character.GetPlayerCharacterMovement().GetCenterFeetPosition()));
        eventInstance.start();
        // Releasing right after start lets FMOD free the instance once playback ends, so listeners
        // get an instance that is already released.
        eventInstance.release();
        onPlayStepOneShot?.Invoke(Character, eventInstance, PlayerSoundEvent.Footstep);
    }

    public void PlayOneShot(PlayerSoundEvent soundEvent)
    {
        // Jump maps to jumpEvent and OnLandedBig to landedBigEvent; Footstep, or any other value,
        // falls back to footstepEvent.
        string path = soundEvent == PlayerSoundEvent.Jump ? jumpEvent : soundEvent == PlayerSoundEvent.OnLandedBig ? landedBigEvent : footstepEvent;
        RuntimeManager.PlayOneShot(path, Character.GetPlayerCharacterMovement().GetCenterFeetPosition());
        onPlayOneShot?.Invoke(Character, soundEvent);
    }
}
