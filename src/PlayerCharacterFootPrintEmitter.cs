using FMOD.Studio;
using UnityEngine;

/// <summary>
/// Leaves a footprint where its character steps, on ground of the layers it is set to: the
/// settings' prefab, laid on the ground and gone after their lifetime. The default settings have
/// no prefab, so they leave none.
/// </summary>
public class PlayerCharacterFootPrintEmitter : MonoBehaviour
{
    private FootPrintEmitterSettings settings = new FootPrintEmitterSettings();
    private int groundMask = int.MaxValue;
    private PlayerCharacterSound characterSound;

    private void OnEnable()
    {
        characterSound = GetComponent<PlayerCharacterSound>();
        if (characterSound)
        {
            characterSound.onPlayStepOneShot += OnPlayStepOneShot;
        }
    }

    private void OnDisable()
    {
        if (characterSound)
        {
            characterSound.onPlayStepOneShot -= OnPlayStepOneShot;
        }
    }

    public void SetEmitter(FootPrintEmitterSettings settings, int groundMask)
    {
        this.settings = settings ?? new FootPrintEmitterSettings();
        this.groundMask = groundMask;
    }

    private void OnPlayStepOneShot(PlayerCharacter playerCharacter, EventInstance eventInstance, PlayerCharacterSound.PlayerSoundEvent soundEvent)
    {
        if (!settings.footPrintPrefab)
        {
            return;
        }

        Vector3 feet = playerCharacter.GetPlayerCharacterMovement().GetCenterFeetPosition();
        if (Physics.Raycast(feet + Vector3.up * 0.1f, Vector3.down, out RaycastHit hit, 1f, groundMask, QueryTriggerInteraction.Ignore))
        {
            GameObject footPrint = Instantiate(settings.footPrintPrefab, hit.point, Quaternion.FromToRotation(Vector3.up, hit.normal));
            Destroy(footPrint, settings.lifetime);
        }
    }
}
