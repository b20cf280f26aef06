using UnityEngine;

/// <summary>
/// Keeps the dynamic lights of the chunks around each viewer up to date.
/// </summary>
public class DynamicLightManager : UnitySingleton<DynamicLightManager>
{
    private const float ChunkSize = 100f;

    public void UpdateChunks(DynamicLightPlayerChunksThreaded chunks, Vector3 position)
    {
        chunks.centerChunk = Vector3Int.FloorToInt(position / ChunkSize);
    }

    public void SetCurrentDynamicLightChunksEnabled(DynamicLightPlayerChunksThreaded chunks, bool bEnabled)
    {
        chunks.bEnabled = bEnabled;
    }
}
