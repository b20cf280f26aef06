using System;
using HawkNetworking;
using UnityEngine;
using UnityEngine.AddressableAssets;

/// <summary>
/// A patch of ground with something buried in it. Digging it on the server spawns the treasure,
/// raises onDug and removes the spot.
/// </summary>
public class TreasureSpot : HawkNetworkBehaviour
{
    [SerializeField] private AssetReference treasurePrefab;

    public event Action<TreasureSpot> onDug;

    private bool bDug;

    public void ServerDig()
    {
        if (bDug || networkObject == null || !networkObject.IsServer())
        {
            return;
        }

        bDug = true;
        if (treasurePrefab != null && treasurePrefab.RuntimeKeyIsValid())
        {
            NetworkPrefab.SpawnNetworkPrefab(treasurePrefab, null, transform.position, transform.rotation);
        }

        onDug?.Invoke(this);
        networkObject.Destroy();
    }

    /// <summary>
    /// Takes the buried treasure of another spot, so a respawned spot holds what the dug one held
    /// (the dug one may be gone by then; its settings are still there to read).
    /// </summary>
    public void CopyFrom(TreasureSpot other)
    {
        if (!ReferenceEquals(other, null))
        {
            treasurePrefab = other.treasurePrefab;
        }
    }
}
