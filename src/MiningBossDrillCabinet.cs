/*
 * Spawns a drill from a cabinet when a player interacts. The interacting client asks the server,
 * and the server spawns the drill through the limit spawner at spawnPoint. Every client then plays
 * a one-shot sound at the cabinet.
 */
using FMODUnity;
using HawkNetworking;
using UnityEngine;
using UnityEngine.AddressableAssets;

public class MiningBossDrillCabinet : HawkNetworkBehaviour
{
    private byte RPC_SERVER_REQUEST_SPAWN;
    private byte RPC_CLIENT_SPAWNED;

    [SerializeField]
    private Transform spawnPoint;

    [SerializeField]
    private AssetReference drillPrefab;

    [SerializeField]
    private DynamicObjectLimitSpawner limitSpawner;

    [SerializeField]
    private ActionInteractBasic interactBasic;

    [SerializeField, EventRef]
    private string spawnedOneshot;

    [SerializeField]
    private MissionCommonComponentRequirements requirements;

    /// <summary>
    /// Time.time of this client's last request. It starts at 0, so interaction is allowed once half
    /// a second of game time has passed.
    /// </summary>
    private float timeSinceRequested;

    protected override void RegisterRPCs(HawkNetworkObject networkObject)
    {
        base.RegisterRPCs(networkObject);

        RPC_SERVER_REQUEST_SPAWN = networkObject.RegisterRPC(ServerRequestSpawn);
        RPC_CLIENT_SPAWNED = networkObject.RegisterRPC(ClientSpawned, RPCValidateMask.Server);
    }

    protected override void NetworkStart(HawkNetworkObject networkObject)
    {
        base.NetworkStart(networkObject);

        interactBasic.isAllowedToInteract.AddCallback(IsAllowedToInteract);
        interactBasic.onInteract += OnInteract;
    }

    private void OnInteract(PlayerController controller)
    {
        timeSinceRequested = Time.time;
        networkObject?.SendRPC(RPC_SERVER_REQUEST_SPAWN, RPCRecievers.Server);
    }

    private bool IsAllowedToInteract(PlayerController controller)
    {
        // A half-second local cooldown. For example, a request at 10.0 s blocks interaction at
        // 10.3 s and allows it again at 10.6 s.
        return requirements.IsRequirementsMet() && Time.time - timeSinceRequested > 0.5f;
    }

    private void ServerRequestSpawn(HawkNetReader reader, HawkRPCInfo info)
    {
        // Without a limit spawner or spawn point nothing spawns and no client sound is sent.
        if (limitSpawner && spawnPoint)
        {
            limitSpawner.ServerSpawn(drillPrefab, null, spawnPoint.position, spawnPoint.rotation);
            networkObject.SendRPC(RPC_CLIENT_SPAWNED, RPCRecievers.All);
        }
    }

    private void ClientSpawned(HawkNetReader reader, HawkRPCInfo info)
    {
        if (!string.IsNullOrEmpty(spawnedOneshot))
        {
            RuntimeManager.PlayOneShot(spawnedOneshot, transform.position);
        }
    }
}
