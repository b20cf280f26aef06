/*
 * Decides each frame which square chunks of 100 units on the x-z plane are loaded. Every
 * PlayerCharacter and every WorldKeepChunkLoadedLock adds the chunks within chunkLoadRadius of its
 * own chunk. The difference from the previous frame's set drives the unload and load
 * notifications, sent through the global events and through per-chunk callbacks. Special scenes
 * are only kept as a count per name.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Streams the world in square chunks of ChunkSize units: every frame the chunks within
/// chunkLoadRadius of a player character or of a WorldKeepChunkLoadedLock are loaded, the others
/// unloaded, and the listeners are told. Also keeps count of the special scenes that are loaded.
/// </summary>
public class WorldManager : UnitySingleton<WorldManager>
{
    public const int ChunkSize = 100;

    public event Action<Vector2Int> onSceneChunkLoaded;
    public event Action<Vector2Int> onSceneChunkUnloaded;

    /// <summary>
    /// In chunks: 1 loads the 3 x 3 chunks around each player.
    /// </summary>
    [SerializeField] private int chunkLoadRadius = 1;

    private HashSet<Vector2Int> loadedChunks = new HashSet<Vector2Int>();
    private Dictionary<Vector2Int, Action<Vector2Int>> chunkLoadedCallbacks = new Dictionary<Vector2Int, Action<Vector2Int>>();
    private Dictionary<Vector2Int, Action<Vector2Int>> chunkUnloadedCallbacks = new Dictionary<Vector2Int, Action<Vector2Int>>();
    private Dictionary<string, int> specialScenes = new Dictionary<string, int>();

    public static Vector2Int WorldToChunkSpace(Vector3 position)
    {
        return WorldToChunkSpace(position, ChunkSize);
    }

    public static Vector2Int WorldToChunkSpace(Vector3 position, int chunkSize)
    {
        // Floors rather than truncates so negative coordinates land correctly: x = -1 gives chunk
        // -1 and x = 250 gives chunk 2. Height is ignored, and z becomes the second component.
        return new Vector2Int(Mathf.FloorToInt(position.x / chunkSize), Mathf.FloorToInt(position.z / chunkSize));
    }

    /// <summary>
    /// The world position of the chunk's corner with the lowest x and z.
    /// </summary>
    public static Vector3 ChunkSpaceToWorld(Vector2Int chunkPos)
    {
        return new Vector3(chunkPos.x * ChunkSize, 0f, chunkPos.y * ChunkSize);
    }

    public bool IsChunkLoaded(Vector2Int chunkPos)
    {
        return loadedChunks.Contains(chunkPos);
    }

    public void AddOnSceneChunkLoadedCallback(Vector2Int chunkPos, Action<Vector2Int> callback)
    {
        chunkLoadedCallbacks.TryGetValue(chunkPos, out var callbacks);
        // Adding to a missing entry combines null with the callback, which yields just the
        // callback, so the first add needs no special case.
        chunkLoadedCallbacks[chunkPos] = callbacks + callback;
    }

    public void RemoveOnSceneChunkLoadedCallback(Vector2Int chunkPos, Action<Vector2Int> callback)
    {
        if (chunkLoadedCallbacks.TryGetValue(chunkPos, out var callbacks))
            chunkLoadedCallbacks[chunkPos] = callbacks - callback;
    }

    public void AddOnSceneChunkUnloadedCallback(Vector2Int chunkPos, Action<Vector2Int> callback)
    {
        chunkUnloadedCallbacks.TryGetValue(chunkPos, out var callbacks);
        chunkUnloadedCallbacks[chunkPos] = callbacks + callback;
    }

    public void RemoveOnSceneChunkUnloadedCallback(Vector2Int chunkPos, Action<Vector2Int> callback)
    {
        if (chunkUnloadedCallbacks.TryGetValue(chunkPos, out var callbacks))
            chunkUnloadedCallbacks[chunkPos] = callbacks - callback;
    }

    public void LoadSpecialScene(string sceneName)
    {
        if (string.IsNullOrEmpty(sceneName))
            return;

        specialScenes.TryGetValue(sceneName, out int count);
        specialScenes[sceneName] = count + 1;
    }

    /// <summary>
    /// The scene goes once every load of it has been matched by an unload.
    /// </summary>
    public void UnloadSpecialScene(string sceneName)
    {
        // An unload with no matching load is ignored, so a stored count never drops below one.
        if (string.IsNullOrEmpty(sceneName) || !specialScenes.TryGetValue(sceneName, out int count))
            return;

        if (count > 1)
            specialScenes[sceneName] = count - 1;
        else
            specialScenes.Remove(sceneName);
    }

    private void Update()
    {
        // The set is rebuilt from scratch every frame, so a chunk stays loaded only while a player
        // or lock is near it this frame.
        var wanted = new HashSet<Vector2Int>();
        foreach (var playerCharacter in FindObjectsOfType<PlayerCharacter>())
            AddChunksAround(wanted, playerCharacter.GetPlayerPosition());
        foreach (var chunkLock in FindObjectsOfType<WorldKeepChunkLoadedLock>())
            AddChunksAround(wanted, chunkLock.transform.position);

        // Iterates a copy because loadedChunks is changed inside the loop. Unloads are sent before
        // loads within the same frame.
        foreach (var chunkPos in new List<Vector2Int>(loadedChunks))
        {
            if (!wanted.Contains(chunkPos))
            {
                loadedChunks.Remove(chunkPos);
                onSceneChunkUnloaded?.Invoke(chunkPos);
                if (chunkUnloadedCallbacks.TryGetValue(chunkPos, out var callbacks))
                    callbacks?.Invoke(chunkPos);
            }
        }

        foreach (var chunkPos in wanted)
        {
            // Add returns false for chunks already loaded, so only newly wanted chunks raise load
            // notifications.
            if (loadedChunks.Add(chunkPos))
            {
                onSceneChunkLoaded?.Invoke(chunkPos);
                if (chunkLoadedCallbacks.TryGetValue(chunkPos, out var callbacks))
                    callbacks?.Invoke(chunkPos);
            }
        }
    }

    private void AddChunksAround(HashSet<Vector2Int> chunks, Vector3 position)
    {
        var center = WorldToChunkSpace(position);
        // A radius of r covers (2r+1) squared chunks. With r = 1 around chunk (3,-2), x runs 2..4
        // and y runs -3..-1, giving nine chunks. The HashSet merges the overlaps between nearby
        // sources.
        for (int x = -chunkLoadRadius; x <= chunkLoadRadius; x++)
        {
            for (int y = -chunkLoadRadius; y <= chunkLoadRadius; y++)
                chunks.Add(new Vector2Int(center.x + x, center.y + y));
        }
    }
}
