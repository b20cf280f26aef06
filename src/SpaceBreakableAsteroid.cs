/*
 * Marks breakable asteroids and declines scene chunk object processing for them.
 */
using UnityEngine;

public class SpaceBreakableAsteroid : MonoBehaviour, IProcessSceneChunkObjects
{
    public bool IsProcessSceneChunkObjectAllowed()
    {
        return false;
    }
}
