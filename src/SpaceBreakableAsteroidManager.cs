/*
 * Routes world chunk load and unload events to baked asteroid data keyed on a grid of
 * LocalChunkSize. On wake it initialises every baked entry and indexes it by its chunk position.
 * While enabled it listens to the WorldManager events and adjusts the matching entry's load count.
 */
using System.Collections.Generic;
using UnityEngine;

public class SpaceBreakableAsteroidManager : MonoBehaviour
{
    [SerializeField]
    [HawkReadOnly]
    private SpaceBreakableAsteroidBakedData[] bakedDatas;

    /// <summary>
    /// Holds every baked entry, not only loaded ones. A duplicate chunk position makes
    /// Dictionary.Add throw in Awake.
    /// </summary>
    private Dictionary<Vector2Int, SpaceBreakableAsteroidBakedData> chunksLoaded = new Dictionary<Vector2Int, SpaceBreakableAsteroidBakedData>();

    /// <summary>
    /// Cell size passed to WorldToChunkSpace when scene chunk positions are turned into keys for
    /// this grid.
    /// </summary>
    private static uint LocalChunkSize = 300u;

    private void Awake()
    {
        SpaceBreakableAsteroidBakedData[] baked = bakedDatas;
        for (int i = 0; i < baked.Length; i++)
        {
            baked[i].Init();
            chunksLoaded.Add(baked[i].GetChunkPos(), baked[i]);
        }
    }

    private void OnEnable()
    {
        if (UnitySingleton<WorldManager>.Instance)
        {
            UnitySingleton<WorldManager>.GetRawInstance().onSceneChunkLoaded += OnSceneChunkLoaded;
            UnitySingleton<WorldManager>.GetRawInstance().onSceneChunkUnloaded += OnSceneChunkUnloaded;
        }
    }

    private void OnDisable()
    {
        if (UnitySingleton<WorldManager>.InstanceExists)
        {
            UnitySingleton<WorldManager>.GetRawInstance().onSceneChunkLoaded -= OnSceneChunkLoaded;
            UnitySingleton<WorldManager>.GetRawInstance().onSceneChunkUnloaded -= OnSceneChunkUnloaded;
        }
    }

    private void OnSceneChunkLoaded(Vector2Int chunkPos)
    {
        // Converts the scene chunk to world space and back into a local grid cell. If scene chunks
        // are smaller than LocalChunkSize, several map to one entry, and its reference count keeps
        // it loaded until all of them unload.
        Vector2Int key = WorldManager.WorldToChunkSpace(WorldManager.ChunkSpaceToWorld(chunkPos), (int)LocalChunkSize);
        if (chunksLoaded.TryGetValue(key, out var value))
        {
            value.AddChunkLoadedRef();
        }
    }

    private void OnSceneChunkUnloaded(Vector2Int chunkPos)
    {
        Vector2Int key = WorldManager.WorldToChunkSpace(WorldManager.ChunkSpaceToWorld(chunkPos), (int)LocalChunkSize);
        if (chunksLoaded.TryGetValue(key, out var value))
        {
            value.RemoveChunkLoadedRef();
        }
    }
}
