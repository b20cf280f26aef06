using System;
using HawkNetworking;
using UnityEngine;
using UnityEngine.AddressableAssets;

/// <summary>
/// A thrown banana that turns into a peel where it first lands: on the server the first collision
/// spawns the peel prefab there, upright, tells the listeners, and removes the banana.
/// </summary>
public class BananaToPeel : HawkNetworkBehaviour
{
    [SerializeField]
    private AssetReference peelPrefab;

    private bool bPeeled;

    public event Action<HawkNetworkBehaviour> onServerBananaPeelSpawned;

    private void OnCollisionEnter(Collision collision)
    {
        if (bPeeled || networkObject == null || !networkObject.IsServer())
        {
            return;
        }

        bPeeled = true;
        NetworkPrefab.SpawnNetworkPrefab(peelPrefab, peel =>
        {
            if (peel)
            {
                onServerBananaPeelSpawned?.Invoke(peel);
            }
        }, transform.position, Quaternion.Euler(0f, transform.eulerAngles.y, 0f));

        networkObject.Destroy();
    }
}
