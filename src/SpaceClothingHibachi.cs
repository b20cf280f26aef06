/*
 * Throws a randomly chosen networked prefab from `spawnPoint` as part of an animation. Pressing
 * the hinted action sets bit 0. `OnCustomMaskUpdated` then plays `playClip` once, tracked by
 * `bPlayed`. The clip's event reaches `AnimationEventThrow` through
 * `SpaceClothingHibachiAnimation`, and the server then spawns the object with a set velocity.
 * `ClothingUpdate` clears bit 0 once the animation stops, which makes the action ready again. On
 * the server, spawned bananas and the peels they later produce are tracked in two lists; peels are
 * capped at `MaxSpawned`, and both lists are vanished when the clothing is destroyed.
 */
using System.Collections.Generic;
using HawkNetworking;
using Rewired;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Localization;

public class SpaceClothingHibachi : ClothingCustom
{
    /// <summary>
    /// Maximum number of live peels. When a sixth one arrives, the oldest (index 0) is vanished.
    /// </summary>
    private const int MaxSpawned = 5;
    
    [SerializeField]
    private Transform spawnPoint;

    [SerializeField]
    private float throwForce = 10.0f;

    [SerializeField]
    private AssetReference[] dynamicObjectPrefabs;

    [SerializeField]
    private Animation animation;

    [SerializeField]
    private AnimationClip playClip;

    [SerializeField]
    private LocalizedString throwInputHint;

    /// <summary>
    /// True from the time the clip is started until it finishes. It keeps the clip from restarting
    /// while bit 0 stays set.
    /// </summary>
    private bool bPlayed;

    private List<HawkNetworkBehaviour> spawnedBananas = new List<HawkNetworkBehaviour>();
    private List<HawkNetworkBehaviour> spawnedBananaPeels = new List<HawkNetworkBehaviour>();

    protected override void ClothingUpdate(Player player, bool bInputEnabled, bool bInEnteredAction)
    {
        if (IsReadyToThrow() && bInputEnabled && !bInEnteredAction && IsAllowedCustom())
        {
            SetInputHintVisible(true);
        }
        else
        {
            SetInputHintVisible(false);
        }

        // The end of the clip is taken as the end of the action: the flag is reset and the bit is
        // cleared, so `IsReadyToThrow` becomes true again.
        if (bPlayed && animation && !animation.isPlaying)
        {
            bPlayed = false;
            SetCustomBit(0, false);
        }
    }

    protected override void OnCustomMaskUpdated(byte customMask)
    {
        if (GetCustomBit(0))
        {
            if (!bPlayed)
            {
                bPlayed = true;
                if (animation && playClip)
                {
                    animation.Play(playClip.name);
                    // `Sample` applies the clip's first frame right away, instead of waiting for
                    // the next animation update.
                    animation.Sample();
                }
            }
        }
        else
        {
            bPlayed = false;
        }
    }

    internal void AnimationEventThrow()
    {
        if (!IsServer())
        {
            return;
        }
        
        if (spawnPoint && dynamicObjectPrefabs != null)
        {
            // The integer `Random.Range` excludes its upper bound, so the index runs from 0 to
            // `Length - 1`.
            int randomIndex = UnityEngine.Random.Range(0, dynamicObjectPrefabs.Length);
            AssetReference prefab = dynamicObjectPrefabs[randomIndex];
            if (prefab != null)
            {
                NetworkPrefab.SpawnNetworkPrefab(prefab, x =>
                {
                    if (x)
                    {
                        Rigidbody rigidBody = x.GetComponent<Rigidbody>();
                        if (rigidBody)
                        {
                            // The velocity is set, not added, so every throw leaves at exactly
                            // `throwForce` along the spawn point's forward direction.
                            rigidBody.velocity = spawnPoint.forward * throwForce;
                        }

                        BananaToPeel banana = x.GetComponent<BananaToPeel>();
                        if (banana)
                        {
                            spawnedBananas.Add(x);
                            // Only objects with `BananaToPeel` are tracked. They leave the banana
                            // list when destroyed, and report their peel through the event below.
                            banana.networkObject.onDestroy.AddCallback(OnServerBannaToPeelDestroyed);
                            banana.onServerBananaPeelSpawned += OnServerBannaPeelSpawned;
                        }
                    }
                }, spawnPoint.position, spawnPoint.rotation);
            }
        }
    }

    private void OnServerBannaToPeelDestroyed(HawkNetworkObject networkObject)
    {
        spawnedBananas.Remove(networkObject.GetNetworkBehaviour());
    }

    private void OnServerBannaPeelSpawned(HawkNetworkBehaviour networkBehaviour)
    {
        spawnedBananaPeels.Add(networkBehaviour);

        // Trims from the front, so the oldest peels go first. Entries that have already been
        // destroyed are still removed, to keep the count accurate.
        while (spawnedBananaPeels.Count > MaxSpawned)
        {
            HawkNetworkBehaviour spawned = spawnedBananaPeels[0];
            if (spawned)
            {
                VanishComponent.VanishAndDestroy(spawned.gameObject);
            }
            spawnedBananaPeels.RemoveAt(0);
        }
        
        // The destroy callback is registered after trimming, so a peel that was destroyed
        // elsewhere drops out of the list by itself.
        networkBehaviour.networkObject.onDestroy.AddCallback(OnServerBannaPeelDestroyed);
    }

    private void OnServerBannaPeelDestroyed(HawkNetworkObject networkObject)
    {
        spawnedBananaPeels.Remove(networkObject.GetNetworkBehaviour());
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
                    inputHint.AddHint(this, GetInputHintActionIDStr(), throwInputHint.GetLocalizedString(), OnAction);
                }
                else
                {
                    inputHint.RemoveHint(this, GetInputHintActionIDStr());
                }
            }
        }
    }

    protected override void OnClothesReady(ClothingPiece clothingPiece, CharacterCustomize characterCustomize)
    {
        base.OnClothesReady(clothingPiece, characterCustomize);
        SetCustomBit(0, false);
        bPlayed = false;
    }

    protected override void OnClothesDestroy(ClothingPiece clothingPiece, CharacterCustomize characterCustomize)
    {
        base.OnClothesDestroy(clothingPiece, characterCustomize);
        
        // The lists are walked from the end, and each list is then cleared, whatever its entries'
        // state.
        for (int i = spawnedBananas.Count - 1; i >= 0; i--)
        {
            if (spawnedBananas[i])
            {
                VanishComponent.VanishAndDestroy(spawnedBananas[i].gameObject);
            }
        }

        spawnedBananas.Clear();
        
        for (int i = spawnedBananaPeels.Count - 1; i >= 0; i--)
        {
            if (spawnedBananaPeels[i])
            {
                VanishComponent.VanishAndDestroy(spawnedBananaPeels[i].gameObject);
            }
        }

        spawnedBananaPeels.Clear();
        
        SetInputHintVisible(false);
    }

    private void OnAction(InputHintData hintData, Player player)
    {
        if (player.GetButtonDown(GetInputHintActionID()))
        {
            SetCustomBit(0, true);
        }
    }

    private bool IsReadyToThrow()
    {
        // Ready only when no clip has been started and bit 0 is clear.
        return !bPlayed && !GetCustomBit(0);
    }
}
