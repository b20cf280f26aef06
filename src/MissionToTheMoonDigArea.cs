/*
 * On the server, listens to every TreasureSpot under this object. About 120 seconds after a spot
 * is dug, it spawns a new network copy of the same asset with that spot's position, rotation and
 * parent. When the spawned object is a TreasureSpot, it takes the old spot's settings through
 * CopyFrom and is hooked to the same handler, so a respawned spot is watched like the original.
 */
using System.Collections;
using HawkNetworking;
using UnityEngine;
using UnityEngine.AddressableAssets;

public class MissionToTheMoonDigArea : HawkNetworkBehaviour
{
    protected override void NetworkStart(HawkNetworkObject networkObject)
    {
        base.NetworkStart(networkObject);

        if (networkObject.IsServer())
        {
            foreach (var treasureSpot in GetComponentsInChildren<TreasureSpot>())
            {
                treasureSpot.onDug += OnTreasureDug;
            }
        }
    }

    private void OnTreasureDug(TreasureSpot treasureSpot)
    {
        if (!treasureSpot) return;

        // These values are captured now, so the delayed spawn still has them when it runs.
        var assetid = treasureSpot.GetAssetId();
        var position = treasureSpot.transform.position;
        var rotation = treasureSpot.transform.rotation;
        var parent = treasureSpot.transform.parent;

        StartCoroutine(SpawnTreasureDelayed());

        IEnumerator SpawnTreasureDelayed()
        {
            yield return new WaitForSeconds(120f);
            // Nothing is spawned if the asset id has no valid network prefab or if the parent was
            // destroyed during the wait.
            if (HawkNetworkManager.DefaultInstance.GetNetworkPrefab(assetid) is AssetReference assetRef && assetRef.RuntimeKeyIsValid() && parent)
            {
                NetworkPrefab.SpawnNetworkPrefab(assetRef, (x) =>
                {
                    if (x)
                    {
                        // The parent may be destroyed while the spawn is loading. In that case the
                        // new object is destroyed instead of being left without a parent.
                        if (!parent)
                        {
                            x.networkObject.Destroy();
                            return;
                        }

                        if (x is TreasureSpot newTreasureSpot)
                        {
                            newTreasureSpot.CopyFrom(treasureSpot);
                            newTreasureSpot.onDug += OnTreasureDug;
                        }

                        x.transform.parent = parent;
                    }
                }, position, rotation);
            }
        }
    }
}
