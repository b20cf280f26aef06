/*
 * Gives the wearer a timed spike burst. When the local player presses the hinted action, custom
 * bit 0 is set. While that bit is set, the effect is active. The active state is also pushed,
 * through `OwnerSetInUse`, to any `SpaceClothingCactusPart` on the wearer's other attached
 * clothing. `OnCustomMaskUpdated` reacts only when bit 0 changes. It plays the spike particle and
 * sound, hides the spike renderer and, on the server, knocks out and pushes other player
 * characters near `radiusTransform`. `ClothingUpdate` clears the bit again once `duration` seconds
 * have passed. The hint also depends on `bHasRequiredClothing`, which is refreshed from the
 * wearer's `onClothesChanged` event; that event is subscribed in `OnClothesReady` and unsubscribed
 * in `OnClothesDestroy` and `OnDisable`.
 */
using FMODUnity;
using Rewired;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Localization;
using Player = Rewired.Player;

public class SpaceClothingCactus : ClothingCustom
{
    [SerializeField]
    private AssetReference[] requiredClothing;

    [SerializeField]
    private LocalizedString useCactusHint;

    [SerializeField]
    private BaseParticle baseParticle;

    [SerializeField]
    private Renderer spikeRenderer;

    [SerializeField]
    private float duration = 5.0f;

    [SerializeField] private Transform radiusTransform; 
    
    [SerializeField] private float pushForce = 10.0f; 
    [SerializeField] private float forceRadius = 10.0f; 

    [EventRef] [SerializeField] private string growBackSoundOneshot;

    [EventRef] [SerializeField] private string spikeSoundOneshot;

    private bool bInUse;

    /// <summary>
    /// Cached result of `HasRequiredClothing`, refreshed only by `OnClothesChanged`, so it stays
    /// current only while the event subscription is live.
    /// </summary>
    private bool bHasRequiredClothing;

    /// <summary>
    /// Holds `Time.time` at the last change of bit 0, not an elapsed time; `ClothingUpdate`
    /// subtracts it from the current time.
    /// </summary>
    private float timeSinceUse;

    /// <summary>
    /// Drops the hint and unsubscribes here as well, because a disabled component may never see
    /// `OnClothesDestroy`.
    /// </summary>
    private void OnDisable()
    {
        SetInputHintVisible(false);
        if (clothingPiece && clothingPiece.GetCharacterCustomize())
        {
            clothingPiece.GetCharacterCustomize().onClothesChanged -= OnClothesChanged;
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        SetInputHintVisible(false);
    }

    protected override void OnClothingAllowedCustomChanged(bool bAllowedCustom)
    {
        base.OnClothingAllowedCustomChanged(bAllowedCustom);
    }

    protected override void ClothingUpdate(Player player, bool bInputEnabled, bool bInEnteredAction)
    {
        // The hint is hidden while bit 0 is set, so the burst can't be re-triggered until it has
        // been cleared.
        bool bShowInputHint = bHasRequiredClothing && IsAllowedCustom() && bInputEnabled && !bInEnteredAction && !GetCustomBit(0);

        // For example, if the bit was set at t=12 with `duration` 5, it is cleared on the first
        // update at or after t=17. `OwnerSetInUse` ignores the call on peers that are neither
        // owner nor server.
        if (GetCustomBit(0) && Time.time - timeSinceUse >= duration)
        {
            OwnerSetInUse(false);
        }

        SetInputHintVisible(bShowInputHint);
    }

    protected override void OnCustomMaskUpdated(byte customMask)
    {
        // Holds the current value of bit 0. It is compared with the local `bInUse` so that effects
        // fire once per transition, not on every mask update.
        bool bWasInUse = GetCustomBit(0);
        if (bInUse != bWasInUse)
        {
            timeSinceUse = Time.time;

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


                // Only the server applies the knockback; other peers only play the visuals and
                // sounds.
                if (IsServer() && radiusTransform)
                {
                    PlayerCharacter[] npcs = UnitySingleton<GameInstance>.Instance.GetPlayerCharacters();
                    
                    foreach (PlayerCharacter npcPlayerCharacter in npcs)
                    {
                        // A character is affected when its transform lies within `forceRadius` of
                        // the centre. The wearer is excluded by comparing its `CharacterCustomize`
                        // with this piece's.
                        if (Vector3.Distance(npcPlayerCharacter.GetPlayerTransform().position, radiusTransform.transform.position) <= forceRadius
                            && npcPlayerCharacter.GetPlayerCharacterCustomize() != clothingPiece.GetCharacterCustomize())
                        {
                            RagdollController npcRagdollController = npcPlayerCharacter.GetRagdollController();
                            npcRagdollController?.Knockout();
                            
                            foreach (RagdollPart ragdollPart in npcPlayerCharacter.GetPlayerBody().GetRagdollParts())
                            {
                                Rigidbody rb = ragdollPart.GetRigidbody();
                                
                                if (rb)
                                {
                                     // The push points from the burst centre outward to each
                                     // ragdoll part.
                                     Vector3 dir = (rb.position - radiusTransform.position).normalized;
    
                                     // Raising y to at least 0.5 always adds lift, and the vector
                                     // is not renormalised. For example, (1,0,0) becomes
                                     // (1,0.5,0), which with `pushForce` 10 gives a velocity
                                     // change of (10,5,0).
                                     dir.y = Mathf.Max(dir.y, 0.5f);
                                     
                                     // `VelocityChange` ignores each part's mass, so light and
                                     // heavy parts get the same added velocity.
                                     rb.AddForce(dir * pushForce, ForceMode.VelocityChange);
                                }
                                
                            }
                        }
                    }


                }
            }
            else if (baseParticle && !string.IsNullOrEmpty(growBackSoundOneshot))
            {
                RuntimeManager.PlayOneShotAttached(growBackSoundOneshot, baseParticle.gameObject);
            }
        }

        // Applied on every mask update, not just on transitions, so the renderer always matches
        // `bInUse`: hidden while spiked, shown otherwise.
        if (spikeRenderer)
        {
            spikeRenderer.enabled = !bInUse;
        }
    }

    protected override void OnClothesDestroy(ClothingPiece clothingPiece, CharacterCustomize characterCustomize)
    {
        base.OnClothesDestroy(clothingPiece, characterCustomize);
        SetInputHintVisible(false);

        // Matches the subscription made in `OnClothesReady`.
        characterCustomize.onClothesChanged -= OnClothesChanged;

        // Ends any active burst when the piece is removed, which also resets attached cactus
        // parts.
        OwnerSetInUse(false);
    }

    protected override void OnClothesReady(ClothingPiece clothingPiece, CharacterCustomize characterCustomize)
    {
        base.OnClothesReady(clothingPiece, characterCustomize);
        SetInputHintVisible(false);
        SetCustomBit(1, false);

        characterCustomize.onClothesChanged += OnClothesChanged;
        // Evaluates once right away, since the event only reports later changes.
        OnClothesChanged(characterCustomize);
    }

    private void OnClothesChanged(CharacterCustomize customize)
    {
        bHasRequiredClothing = HasRequiredClothing();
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
                    // The hint carries `OnAction` as its callback, which is how a button press
                    // reaches this component.
                    inputHint.AddHint(this, GetInputHintActionIDStr(), useCactusHint.GetLocalizedString(), new InputHintAction(OnAction));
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
            OwnerSetInUse(true);
        }
    }

    private bool HasRequiredClothing()
    {
        // Returns true when there is no clothing piece or wearer, so missing wearer data never
        // blocks the hint.
        return !clothingPiece || !clothingPiece.GetCharacterCustomize() || clothingPiece.GetCharacterCustomize().IsWearing(requiredClothing);
    }

    public void OwnerSetInUse(bool bInUse)
    {
        // Compares against the local `bInUse`, which follows bit 0 only after
        // `OnCustomMaskUpdated` has run.
        if (this.bInUse == bInUse)
        {
            return;
        }

        // Only the owning peer or the server may change the state.
        if (!IsOwner() && !IsServer())
        {
            return;
        }

        CharacterCustomize customize = clothingPiece.GetCharacterCustomize();
        if (customize)
        {
            // Mirrors the new state onto every attached piece that has a
            // `SpaceClothingCactusPart`, before this piece's own bit is set.
            ClothingPiece[] attachedClothing = customize.GetAttachedClothing();
            foreach (ClothingPiece piece in attachedClothing)
            {
                SpaceClothingCactusPart part = piece.GetComponent<SpaceClothingCactusPart>();
                if (part)
                {
                    part.OwnerSetInUse(bInUse);
                }
            }
        }

        SetCustomBit(0, bInUse);
    }
    
    private void OnDrawGizmosSelected()
    {
        if (radiusTransform)
        {
            Gizmos.color = Color.red;
            // The red sphere shows the knockback range in the editor for the selected object.
            Gizmos.DrawWireSphere(radiusTransform.position, forceRadius);
        }
    }
}
