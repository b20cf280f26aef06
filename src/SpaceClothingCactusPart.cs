/*
 * Companion piece worn alongside the main cactus. It mirrors the in-use state the main piece
 * pushes into it. `OwnerSetInUse` writes bit 0 only when it differs from `bInUse`. On each
 * transition of that bit, `OnCustomMaskUpdated` plays the spike particle and sound or the
 * grow-back sound, and it hides the spike renderer while in use. It reads no input, and its
 * `OwnerSetInUse` has no owner or server check of its own.
 */
using FMODUnity;
using Rewired;
using UnityEngine;

public class SpaceClothingCactusPart : ClothingCustom
{
    [SerializeField]
    private BaseParticle baseParticle;

    [SerializeField]
    private Renderer spikeRenderer;

    [EventRef] [SerializeField] private string growBackSoundOneshot;

    [EventRef] [SerializeField] private string spikeSoundOneshot;

    private bool bInUse;
    
    protected override void OnClothesDestroy(ClothingPiece clothingPiece, CharacterCustomize characterCustomize)
    {
        base.OnClothesDestroy(clothingPiece, characterCustomize);
        // Resets to not-in-use when the piece is removed, which restores the spike renderer.
        OwnerSetInUse(false);
    }

    /// <summary>
    /// Left empty on purpose: this piece has no hint or timer, because the main cactus drives it.
    /// </summary>
    protected override void ClothingUpdate(Player player, bool bInputEnabled, bool bInEnteredAction)
    {

    }

    protected override void OnCustomMaskUpdated(byte customMask)
    {
        bool bWasInUse = GetCustomBit(0);
        // Reacts only when bit 0 differs from the local flag, so the sounds don't repeat on
        // unrelated mask updates.
        if (bInUse != bWasInUse)
        {
            bInUse = bWasInUse;
            if (bInUse)
            {
                if (baseParticle)
                {
                    baseParticle.Play();
                    if (!string.IsNullOrEmpty(spikeSoundOneshot))
                    {
                        RuntimeManager.PlayOneShotAttached(spikeSoundOneshot, baseParticle.gameObject);
                    }
                }
            }
            else if (baseParticle && !string.IsNullOrEmpty(growBackSoundOneshot))
            {
                RuntimeManager.PlayOneShotAttached(growBackSoundOneshot, baseParticle.gameObject);
            }
        }

        // Runs on every mask update so the renderer matches `bInUse` even without a transition.
        if (spikeRenderer)
        {
            spikeRenderer.enabled = !bInUse;
        }
    }

    public void OwnerSetInUse(bool bInUse)
    {
        if (this.bInUse == bInUse)
        {
            return;
        }
        
        SetCustomBit(0, bInUse);
    }
}
