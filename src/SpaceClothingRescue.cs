/*
 * Toggles water jets that push the wearer. Pressing the hinted action flips bit 0. The hint text
 * shows on or off to match the current bit. `OnCustomMaskUpdated` starts or stops the water
 * particles to match the bit. On the server it also starts or stops `PhysicsSim`, which adds force
 * to the character at every physics step while the jets are on. If the hint conditions stop
 * holding, `ClothingUpdate` turns the jets off.
 */
using System.Collections;
using Rewired;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Localization;
using UnityEngine.Serialization;

internal class SpaceClothingRescue : ClothingCustom
{
    [SerializeField] private LocalizedString turnOnInputHint;
    [SerializeField] private LocalizedString turnOffInputHint;

    [SerializeField] private BaseParticle[] waterParticles;
    [SerializeField] private Transform[] forceTransforms;

    [SerializeField] private float force = 10.0f;

    /// <summary>
    /// Handle of the running `PhysicsSim`, or null. It keeps the server from starting a second
    /// copy.
    /// </summary>
    private Coroutine physicsCoroutine;

    /// <summary>
    /// Found on a parent of the wearer's customise component. If it is null, `PhysicsSim` keeps
    /// running but adds no force.
    /// </summary>
    private PlayerCharacterMovement characterMovement;

    private void OnDisable()
    {
        // The handle is cleared so that a later mask update on the server can start a fresh
        // coroutine.
        physicsCoroutine = null;
        SetInputHintVisible(false);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        SetInputHintVisible(false);
    }

    protected override void ClothingUpdate(Player player, bool bInputEnabled, bool bInEnteredAction)
    {
        bool bShowHint = bInputEnabled && !bInEnteredAction && IsAllowedCustom();
        SetInputHintVisible(bShowHint);

        // When input becomes disabled, an action is entered, or custom use is not allowed, the
        // jets are switched off.
        if (!bShowHint && GetCustomBit(0))
        {
            SetCustomBit(0, false);
        }
    }

    protected override void OnClothesReady(ClothingPiece clothingPiece, CharacterCustomize characterCustomize)
    {
        base.OnClothesReady(clothingPiece, characterCustomize);
        
        characterMovement = characterCustomize.GetComponentInParent<PlayerCharacterMovement>();
    }

    protected override void OnClothesDestroy(ClothingPiece clothingPiece, CharacterCustomize characterCustomize)
    {
        base.OnClothesDestroy(clothingPiece, characterCustomize);
        SetInputHintVisible(false);
        // The bit and the coroutine are both cleared, so no force continues after the piece is
        // removed.
        SetCustomBit(0, false);

        if (physicsCoroutine != null)
        {
            StopCoroutine(physicsCoroutine);
            physicsCoroutine = null;
        }
    }

    protected override void OnCustomMaskUpdated(byte customMask)
    {
        bool enabled = GetCustomBit(0);

        foreach (BaseParticle waterParticle in waterParticles)
        {
            if (waterParticle)
            {
                waterParticle.SetPlaying(enabled);
            }
        }

        if (IsServer())
        {
            if (enabled)
            {
                if (physicsCoroutine == null)
                {
                    physicsCoroutine = StartCoroutine(PhysicsSim());
                }
            }
            else if (physicsCoroutine != null)
            {
                StopCoroutine(physicsCoroutine);
                physicsCoroutine = null;
            }
        }
    }

    private IEnumerator PhysicsSim()
    {
        // One instance is reused for every wait, so no new object is made each step.
        WaitForFixedUpdate waitForFixedUpdate = new WaitForFixedUpdate();

        while (true)
        {
            yield return waitForFixedUpdate;

            if (characterMovement)
            {
                // For example, `force` 10 with the default `fixedDeltaTime` of 0.02 gives 0.2 for
                // each transform at each step, and the effects of several transforms add up.
                float finalForce = force * Time.fixedDeltaTime;
                foreach (Transform t in forceTransforms)
                {
                    // The push is opposite each transform's forward direction, so the body moves
                    // away from where the jets point.
                    characterMovement.AddForceToBody(finalForce * -t.forward, ForceMode.Acceleration);
                }
            }
        }
    }

    private void SetInputHintVisible(bool bVisible)
    {
        if (playerController && playerController.IsLocal())
        {
            PlayerControllerInputHint inputHint = playerController.GetPlayerControllerInputHint();
            if (inputHint)
            {
                if (bVisible)
                {
                    // The label is chosen from the current bit, so the hint offers the opposite of
                    // the present state.
                    if (GetCustomBit(0))
                    {
                        inputHint.AddHint(this, GetInputHintActionIDStr(), turnOffInputHint.GetLocalizedString(), OnAction);
                    }
                    else
                    {
                        inputHint.AddHint(this, GetInputHintActionIDStr(), turnOnInputHint.GetLocalizedString(), OnAction);
                    }
                }
                else
                {
                    inputHint.RemoveHint(this, GetInputHintActionIDStr());
                }
            }
        }
    }

    private void OnAction(InputHintData hintData, Player player)
    {
        if (player.GetButtonDown(GetInputHintActionID()) && IsAllowedCustom())
        {
            // Flips the bit, so one button turns the jets both on and off.
            SetCustomBit(0, !GetCustomBit(0));
        }
    }
}
