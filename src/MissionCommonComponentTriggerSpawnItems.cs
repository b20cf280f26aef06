/*
 * Spawning is driven from the server alone: NetworkPost registers for variable changes of every
 * mission the requirements name and checks at once, each later change checks again, and
 * ServerCheckSpawn spawns the whole batch the first time the requirements hold.
 */
using System;
using HawkNetworking;
using UnityEngine;
using UnityEngine.AddressableAssets;

/// <summary>
/// Spawns its items once, on the server, as soon as its requirements are met (at the network start
/// or at a later mission variable change), and tells onItemSpawned of each.
/// </summary>
public class MissionCommonComponentTriggerSpawnItems : HawkNetworkSubBehaviour
{
    public event Action<HawkNetworkBehaviour> onItemSpawned;

    [SerializeField] private MissionCommonComponentRequirements requirements;
    [SerializeField] private AssetReference[] itemPrefabs;
    [SerializeField] private Transform spawnTransform;

    private bool bSpawned;
    private bool bListening;

    public override void NetworkPost(HawkNetworkObject networkObject)
    {
        base.NetworkPost(networkObject);

        if (!networkObject.IsServer())
            return;

        // False here because ServerCheckSpawn just below already checks the current values once.
        requirements.SetupVariableChangeCallback(OnVariableChanged, false);
        bListening = true;
        ServerCheckSpawn();
    }

    private void OnDestroy()
    {
        // Only a server ever registered the callback, so only it has one to remove.
        if (bListening)
            requirements.UnsetupVariableChangeCallback(OnVariableChanged);
    }

    private void OnVariableChanged(WorldMissionCommon mission, string variableGUIDStr, int variableValue)
    {
        ServerCheckSpawn();
    }

    private void ServerCheckSpawn()
    {
        if (bSpawned || itemPrefabs == null || !requirements.IsRequirementsMet())
            return;

        // Set before spawning, so later variable changes spawn no second batch, even when every
        // prefab key turns out to be invalid.
        bSpawned = true;
        Transform at = spawnTransform ? spawnTransform : transform;
        foreach (var itemPrefab in itemPrefabs)
        {
            if (itemPrefab == null || !itemPrefab.RuntimeKeyIsValid())
                continue;

            // The spawn completes later; a failed one yields null, which onItemSpawned never hears
            // of.
            NetworkPrefab.SpawnNetworkPrefab(itemPrefab, (networkBehaviour) =>
            {
                if (networkBehaviour)
                    onItemSpawned?.Invoke(networkBehaviour);
            }, at.position, at.rotation);
        }
    }
}
