/*
 * Runs a chain of sliding ball puzzles at one spawn point. The first player to enter the area
 * spawns the first prefab. Each completion of the current puzzle advances the index, spawns the
 * next prefab and tells all peers to play the part sound. After the last prefab, peers play the
 * completed sound, every key holder spawns a key, and the chain starts again at the first prefab.
 */
using UnityEngine;
using UnityEngine.AddressableAssets;

public class AlienTransporterBallSelectorPuzzleSlidingHandler : HawkNetworking.HawkNetworkSubBehaviour
{
    [SerializeField, FMODUnity.EventRef] 
    private string partCompleted =
        "event:/Objects_Space/AlienTestsMission/Objects_Space_AlienTests_OrbPuzzle_PuzzlePartComplete";
    [SerializeField, FMODUnity.EventRef] 
    private string completed = "event:/Objects_Space/AlienTestsMission/Objects_Space_AlienTests_OrbPuzzle_PuzzleComplete";
    
    [SerializeField]
    private AssetReference[] puzzlesInOrderPrefabs;
    
    [SerializeField]
    private AlienTransporterBallPuzzleKeyHolder[] keyHolders;

    [SerializeField]
    private WobblyPlayerCharacterTrigger area;

    [SerializeField] 
    private Transform puzzleSpawnTransform;
    
    private AlienTransporterBallSelectorPuzzleSliding currentPuzzle;

    private int puzzleIndex = 0;

    private byte RPC_CLIENT_COMPLETE;

    public override void RegisterRPCs(HawkNetworking.HawkNetworkObject networkObject)
    {
        base.RegisterRPCs(networkObject);
        RPC_CLIENT_COMPLETE = networkObject.RegisterRPC(ClientComplete, HawkNetworking.RPCValidateMask.Server);
    }

    public override void NetworkStart(HawkNetworking.HawkNetworkObject networkObject)
    {
        base.NetworkStart(networkObject);
        // A player already inside at start is treated as a first entry.
        if (area.GetOverlappingPlayers().Count > 0)
            OnServerFirstPlayerEnter(area.GetOverlappingPlayers()[0]);
        area.onServerFirstPlayerEnter += OnServerFirstPlayerEnter;
    }

    private void OnServerFirstPlayerEnter(PlayerCharacter playerCharacter)
    {
        // An empty list spawns nothing. Each new first entry respawns the first prefab and starts
        // the count over, so the next completion brings the second.
        puzzleIndex = 0;
        if(puzzlesInOrderPrefabs.Length > 0)
            ServerSetCurrentPuzzle(puzzlesInOrderPrefabs[0]);
    }

    private void OnDestroy()
    {
        if(currentPuzzle)
            currentPuzzle.networkObject.Destroy();
    }

    /// <summary>
    /// Spawns asynchronously, and the previous puzzle vanishes only once the new one has arrived. A
    /// spawn that finishes after this handler is destroyed, or that lacks the sliding component, is
    /// destroyed again.
    /// </summary>
    private void ServerSetCurrentPuzzle(AssetReference prefab)
    {
        if (prefab != null && prefab.RuntimeKeyIsValid())
        {
            NetworkPrefab.SpawnNetworkPrefab(prefab, (x) =>
            {
                if (x)
                {
                    if (!this)
                    {
                        x.networkObject.Destroy();
                        return;
                    }
                    if (currentPuzzle)
                    {
                        VanishComponent.VanishAndDestroy(currentPuzzle.gameObject);
                    }
                    currentPuzzle = x.GetComponent<AlienTransporterBallSelectorPuzzleSliding>();
                    if (!currentPuzzle)
                    {
                        x.networkObject.Destroy();
                        return;
                    }
                    currentPuzzle.onCompleted += OnPuzzleCompleted;
                }
                
                
            }, puzzleSpawnTransform.position, puzzleSpawnTransform.rotation);
        }

        
    }

    /// <summary>
    /// Example with three prefabs: the first two completions raise the index to 1 and 2, send false
    /// and spawn those prefabs. The third raises it to 3, which is not below the length, so true is
    /// sent, keys spawn and prefab 0 comes back.
    /// </summary>
    private void OnPuzzleCompleted(AlienTransporterBallSelectorPuzzleSliding puzzleSliding)
    {
        puzzleIndex++;
       
       
        if (puzzlesInOrderPrefabs.Length <= puzzleIndex)
        {
            networkObject.SendRPC(RPC_CLIENT_COMPLETE, HawkNetworking.RPCRecievers.All, true);
            
            if (keyHolders != null)
            {
                foreach (AlienTransporterBallPuzzleKeyHolder alienTransporterBallPuzzleKeyHolder in keyHolders)
                {
                    alienTransporterBallPuzzleKeyHolder.ServerSpawnKey();
                }
            }
            
            puzzleIndex = 0;
            
            if (puzzlesInOrderPrefabs.Length > puzzleIndex)
            {
                ServerSetCurrentPuzzle(puzzlesInOrderPrefabs[puzzleIndex]);
            }
        }
        else
        {
            networkObject.SendRPC(RPC_CLIENT_COMPLETE, HawkNetworking.RPCRecievers.All, false);
            ServerSetCurrentPuzzle(puzzlesInOrderPrefabs[puzzleIndex]);
        }
    }

    /// <summary>
    /// Runs on every peer. True plays the full-completion sound and false the part sound, both at
    /// this handler's position; an empty event path plays nothing.
    /// </summary>
    private void ClientComplete(HawkNetworking.HawkNetReader reader, HawkNetworking.HawkRPCInfo info)
    {
        if (reader.ReadBoolean())
        {
            if (!string.IsNullOrEmpty(completed))
            {
                FMODUnity.RuntimeManager.PlayOneShot(completed, transform.position);
            }
        }
        else
        {
            if (!string.IsNullOrEmpty(partCompleted))
            {
                FMODUnity.RuntimeManager.PlayOneShot(partCompleted, transform.position);
            }
        }
    }
}
