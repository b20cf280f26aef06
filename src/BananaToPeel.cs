using System;
using HawkNetworking;
using UnityEngine;
using UnityEngine.AddressableAssets;

/// <summary>
/// A thrown thing that lands as something else (a banana that leaves its peel). On the server the
/// first collision spawns peelPrefab where it landed, upright, hands it to the listeners and
/// removes this object.
/// </summary>
public class BananaToPeel : HawkNetworkBehaviour
{
    [SerializeField]
    private AssetReference peelPrefab;

    private bool bLanded;

    public event Action<HawkNetworkBehaviour> onServerBananaPeelSpawned;

    private void OnCollisionEnter(Collision collision)
    {
        if (bLanded || networkObject == null || !networkObject.IsServer())
        {
            return;
        }

        bLanded = true;
        if (peelPrefab != null && peelPrefab.RuntimeKeyIsValid())
        {
            NetworkPrefab.SpawnNetworkPrefab(peelPrefab, peel =>
            {
                if (peel)
                {
                    onServerBananaPeelSpawned?.Invoke(peel);
                }
            }, transform.position, Quaternion.AngleAxis(transform.eulerAngles.y, Vector3.up));
        }

        networkObject.Destroy();
    }
}
