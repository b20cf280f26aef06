using UnityEngine;

/// <summary>
/// A dynamic object that belongs to the world map. The original is the one placed in the map,
/// which every peer runs for itself; the copies the server spawns of it are not originals.
/// </summary>
public class WorldDynamicObject : DynamicObject
{
    [SerializeField]
    private bool bOriginalObject;

    public bool IsOrignalObject()
    {
        return bOriginalObject;
    }
}
