using UnityEngine;

/// <summary>
/// The dynamic-light chunks around one viewer: where they are centred and whether they are lit.
/// </summary>
public class DynamicLightPlayerChunksThreaded
{
    public Vector3Int centerChunk;
    public bool bEnabled;
}
