using UnityEngine;

/// <summary>
/// While it is active, WorldManager keeps the chunks around it loaded, players near or not.
/// </summary>
public class WorldKeepChunkLoadedLock : MonoBehaviour
{
}
