/*
 * Resets one area of the gravity puzzle on the server. The section scans its box bounds for
 * overlapping non-trigger colliders, vanishes dynamic objects, sends platforms to HitDeath and
 * collects players. Each object spawn then removes its previous prop and spawns a new one from an
 * addressable prefab. Finally, the collected players are respawned in turn across the spawn
 * points. Spawned props get a RespawnPropWhenDestroyed component, which is removed before a reset
 * vanishes them.
 */
using System.Collections.Generic;
using HawkNetworking;
using UnityEngine;
using UnityEngine.AddressableAssets;

[System.Serializable]
internal class AlienSecretGravityPuzzle_Section_ObjectSpawn
{
    [SerializeField]
    private AssetReference prefab = null;

    [SerializeField]
    private Transform spawnTransform = null;

    /// <summary>
    /// Last spawned prop; it stays null until the asynchronous spawn callback delivers it.
    /// </summary>
    private HawkNetworkBehaviour instance = null;
    /// <summary>
    /// Blocks overlapping spawn requests: a Restart while a spawn is pending only removes the old
    /// instance.
    /// </summary>
    private bool bSpawning = false;

    internal void Restart()
    {
        if(instance)
        {
            var rwpwd = instance.GetComponent<RespawnPropWhenDestroyed>();
            if(rwpwd)
            {
                // The RespawnPropWhenDestroyed component is removed before vanishing, in the same
                // order the section scan uses.
                Object.Destroy(rwpwd);
            }
            VanishComponent.VanishAndDestroy(instance.gameObject);
            instance = null;
        }

        if(!bSpawning && spawnTransform)
        {
            bSpawning = true;
            NetworkPrefab.SpawnNetworkPrefab(prefab, (x) =>
            {
                // Cleared inside the callback, so the flag resets only when the spawn finishes,
                // even if x comes back null.
                bSpawning = false;
                instance = x;
                if(x)
                {
                    x.gameObject.AddComponent<RespawnPropWhenDestroyed>();
                }
            }, spawnTransform.position, spawnTransform.rotation);
        }
    }
}

[DisallowMultipleComponent]
internal class AlienSecretGravityPuzzle_Section : MonoBehaviour
{
    [SerializeField]
    private AlienSecretGravityPuzzle_Section_ObjectSpawn[] objectSpawns = null;

    [SerializeField]
    private BoxBounds[] sectionArea = null;

    [SerializeField]
    private PlayerCharacterSpawnPoint[] spawnPoints = null;

    public void ServerRestart()
    {
        if(!HawkNetworkManager.DefaultInstance.IsServer())
            return;

        // A set, because one player's several colliders can overlap several boxes, and each player
        // must be respawned only once.
        HashSet<PlayerCharacter> hitPlayers = new HashSet<PlayerCharacter>();
        for(int i = 0; i < sectionArea.Length; ++i)
        {
            BoxBounds boxBounds = sectionArea[i];
            if(boxBounds)
            {
                // Trigger colliders are left out of the overlap query.
                foreach(Collider collider in boxBounds.Overlaps(int.MaxValue, QueryTriggerInteraction.Ignore))
                {
                    // Anything under an AlienSecretGravityPuzzle_SectionIgnoreReset is left in
                    // place.
                    if(collider.GetComponentInParent<AlienSecretGravityPuzzle_SectionIgnoreReset>())
                        continue;
                    HawkNetworkBehaviour hnb = collider.GetComponentInParent<HawkNetworkBehaviour>();
                    if(hnb is DynamicObject dynamicObject)
                    {
                        var rwpwd = dynamicObject.GetComponent<RespawnPropWhenDestroyed>();
                        if(rwpwd)
                        {
                            Object.Destroy(rwpwd);
                        }
                        VanishComponent.VanishAndDestroy(dynamicObject.gameObject);
                    }
                    else if(hnb is PlayerCharacter playerCharacter)
                    {
                        hitPlayers.Add(playerCharacter);
                    }
                    else if(hnb is AlienSecretGravityPuzzleMovingPlatform platform)
                    {
                        // A platform can show up once per overlapping collider; its bDead flag
                        // makes repeat calls return early.
                        platform.HitDeath();
                    }
                }
            }
        }

        // Spawns run after the scan, so props spawned in this pass are not vanished by it.
        for(int i = 0; i < objectSpawns.Length; ++i)
        {
            objectSpawns[i].Restart();
        }

        // With no spawn points, the collected players stay where they are.
        if(spawnPoints != null && spawnPoints.Length > 0)
        {
            // Players are spread in turn: with 3 spawn points, the 4th player respawned reuses
            // point 0. Players without a controller do not advance the index.
            int next = 0;
            foreach(var player in hitPlayers)
            {
                var pc = player.GetPlayerController();
                if(pc)
                {
                    UnitySingleton<GameInstance>.Instance.GetGamemode().RespawnPlayerCharacter(pc, spawnPoints[next % spawnPoints.Length]);
                    ++next;
                }
            }
        }
    }
}
