using HawkNetworking;
using UnityEngine;

/// <summary>
/// Brings a prop back: when the prop's network behaviour is destroyed on the server (vanished in a
/// death area, say), a new copy of its prefab is spawned where the prop was when this woke, with
/// this component again. Destroy this component first to get rid of the prop for good.
/// </summary>
public class RespawnPropWhenDestroyed : MonoBehaviour
{
    private HawkNetworkBehaviour prop;
    private Vector3 spawnPosition;
    private Quaternion spawnRotation;

    private void Awake()
    {
        prop = GetComponent<HawkNetworkBehaviour>();
        spawnPosition = transform.position;
        spawnRotation = transform.rotation;
        if (prop)
        {
            prop.onDestroy.AddCallback(OnPropDestroyed);
        }
    }

    private void OnDestroy()
    {
        if (prop)
        {
            prop.onDestroy.RemoveCallback(OnPropDestroyed);
        }
    }

    private void OnPropDestroyed(HawkNetworkBehaviour destroyed)
    {
        if (HawkNetworkManager.DefaultInstance.IsServer())
        {
            NetworkPrefab.DuplicateNetworkPrefab(destroyed, x =>
            {
                if (x)
                {
                    x.gameObject.AddComponent<RespawnPropWhenDestroyed>();
                }
            }, spawnPosition, spawnRotation);
        }
    }
}
