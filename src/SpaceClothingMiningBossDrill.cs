/*
 * Spawns a networked drill at `spawnTransform`, with a five-second lock between uses. Bit 0 is
 * that lock. Pressing the action sets it when it is clear. The server then sees it in
 * `OnCustomMaskUpdated` and starts a coroutine that spawns the drill, waits, and clears the bit.
 * The objects in `showWhenAvaliable` are active only while the bit is clear. The server tracks
 * spawned drills, keeps at most `MaxDrills`, and vanishes all of them when the clothing is
 * removed.
 */
using System.Collections;
using System.Collections.Generic;
using HawkNetworking;
using Rewired;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Localization;

public class SpaceClothingMiningBossDrill : ClothingCustom
{
    /// <summary>
    /// With the value 1, each new drill replaces the previous one.
    /// </summary>
    private const int MaxDrills = 1;

    [SerializeField]
    private AssetReference drillPrefab;

    [SerializeField]
    private Transform spawnTransform;
    
    [SerializeField]
    private LocalizedString spawnDrillText;

    [SerializeField] private GameObject[] showWhenAvaliable;

    private List<HawkNetworkBehaviour> spawnedDrills = new List<HawkNetworkBehaviour>();

    /// <summary>
    /// A non-null handle means a spawn-and-wait cycle is running. It keeps further mask updates
    /// from starting a second cycle.
    /// </summary>
    private Coroutine serverDrillCoroutine;

    private void OnDisable()
    {
        // Unity stops coroutines when the behaviour is disabled, so the lock bit is cleared and the
        // handle is dropped to let a new one start later.
        if (serverDrillCoroutine != null && IsServer())
        {
            SetCustomBit(0, false);
        }
        serverDrillCoroutine = null;
        SetInputHintVisible(false);
    }

    protected override void ClothingUpdate(Player player, bool bInputEnabled, bool bInEnteredAction)
    {
        if (IsReadyToSpawnDrill() && bInputEnabled && !bInEnteredAction && IsAllowedCustom())
        {
            SetInputHintVisible(true);
        }
        else
        {
            SetInputHintVisible(false);
        }
    }

    protected override void OnCustomMaskUpdated(byte customMask)
    {
        // Spawning starts only on the server, only while the lock is set, and only if no cycle is
        // already running.
        if (IsServer() && !IsReadyToSpawnDrill() && serverDrillCoroutine == null)
        {
            serverDrillCoroutine = StartCoroutine(ServerSpawnDrillEnumerator());
        }

        // Read after the coroutine check so that the shown objects reflect the bit as it is now.
        bool bIsReadyToSpawn = IsReadyToSpawnDrill();
        
        if (showWhenAvaliable != null)
        {
            foreach (var showObj in showWhenAvaliable)
            {
                if (showObj)
                {
                    // These objects act as an availability indicator: visible only when a drill
                    // can be requested.
                    showObj.SetActive(bIsReadyToSpawn);
                }
            }
        }
    }

    protected override void OnClothesReady(ClothingPiece clothingPiece, CharacterCustomize characterCustomize)
    {
        base.OnClothesReady(clothingPiece, characterCustomize);
        SetCustomBit(0, false);
    }

    protected override void OnClothesDestroy(ClothingPiece clothingPiece, CharacterCustomize characterCustomize)
    {
        base.OnClothesDestroy(clothingPiece, characterCustomize);
        
        for (int i = spawnedDrills.Count - 1; i >= 0; i--)
        {
            if (spawnedDrills[i])
            {
                VanishComponent.VanishAndDestroy(spawnedDrills[i].gameObject);
            }
        }

        spawnedDrills.Clear();
        
        SetInputHintVisible(false);
    }

    private void ServerSpawnDrill()
    {
        if (IsServer() && spawnTransform)
        {
            NetworkPrefab.SpawnNetworkPrefab(drillPrefab, x =>
            {
                if (x)
                {
                    // By the time the callback runs, the wearer may be destroyed or inactive. In
                    // that case the new drill is destroyed instead of tracked.
                    if (!this || !gameObject || !gameObject.activeInHierarchy)
                    {
                        x.networkObject.Destroy();
                        return;
                    }
                    
                    // Drops the oldest drill before adding the new one, to stay at `MaxDrills`.
                    if (spawnedDrills.Count >= MaxDrills)
                    {
                        VanishComponent.VanishAndDestroy(spawnedDrills[0].gameObject);
                    }
                    spawnedDrills.Add(x);
                    
                    // Registers a callback so that a drill destroyed elsewhere leaves the tracking
                    // list.
                    x.onDestroy.AddCallback(OnDrillDestroyed);
                }
            }, spawnTransform.position, spawnTransform.rotation, null, true, false, false, true);
        }
    }

    private void OnDrillDestroyed(HawkNetworkBehaviour networkBehaviour)
    {
        spawnedDrills.Remove(networkBehaviour);
    }

    private IEnumerator ServerSpawnDrillEnumerator()
    {
        ServerSpawnDrill();
        // This wait is the cooldown: bit 0 stays set, and the hint stays hidden, for these five
        // seconds after each spawn.
        yield return new WaitForSeconds(5.0f);
        SetCustomBit(0, false);
        // Clearing the handle lets the next lock set by a press start a new cycle.
        serverDrillCoroutine = null;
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
                    inputHint.AddHint(this, GetInputHintActionIDStr(),spawnDrillText.GetLocalizedString(), OnAction);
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
        if (player.GetButtonDown(GetInputHintActionID()))
        {
            ClientRequestSpawnDrill();
        }
    }

    private void ClientRequestSpawnDrill()
    {
        // Does nothing while the lock is already set, so presses during the cooldown are ignored.
        if (IsReadyToSpawnDrill())
        {
            SetCustomBit(0, true);
        }
    }

    private bool IsReadyToSpawnDrill()
    {
        return !GetCustomBit(0);
    }
}
