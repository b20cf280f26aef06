/*
 * Swaps one chunk's baked renderers for its live breakable asteroids while the chunk is loaded.
 * Init runs once: it hides the asteroids, shows the baked renderers and collects each asteroid's
 * Fence, marking it not to be destroyed. After that, a count of loads decides the swap. The first
 * load shows the asteroids and hides the renderers, and the last unload reverses this and recovers
 * each collected Fence.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
internal class SpaceBreakableAsteroidBakedData
{
    [SerializeField]
    private Renderer[] renderers;

    [SerializeField]
    private Vector2Int chunkPos;

    [SerializeField]
    private SpaceBreakableAsteroid[] asteroids;

    /// <summary>
    /// Fences found on the asteroids; Init re-creates the list if it is null.
    /// </summary>
    private List<Fence> fences = new List<Fence>();

    /// <summary>
    /// Number of outstanding loads for this chunk. Only the change from 0 to 1 and from 1 to 0
    /// alters what is shown.
    /// </summary>
    private int chunkLoadedRef;

    private bool bInit;

    public SpaceBreakableAsteroidBakedData(Renderer[] renderers, SpaceBreakableAsteroid[] asteroids, Vector2Int chunkPos)
    {
        this.renderers = renderers;
        this.chunkPos = chunkPos;
        this.asteroids = asteroids;
    }

    public void Init()
    {
        // Repeated calls are ignored, so no Fence is added twice.
        if (bInit)
        {
            return;
        }
        bInit = true;
        if (fences == null)
        {
            fences = new List<Fence>();
        }
        foreach (SpaceBreakableAsteroid spaceBreakableAsteroid in asteroids)
        {
            if (spaceBreakableAsteroid)
            {
                Fence component = spaceBreakableAsteroid.GetComponent<Fence>();
                if (component)
                {
                    // Collected so that the last unload can call ServerRecoverFence on it.
                    component.SetDontDestroy(true);
                    fences.Add(component);
                }
                spaceBreakableAsteroid.gameObject.SetActive(false);
            }
        }
        foreach (Renderer renderer in renderers)
        {
            if (renderer)
            {
                renderer.enabled = true;
            }
        }
    }

    public void AddChunkLoadedRef()
    {
        if (chunkLoadedRef == 0)
        {
            foreach (Renderer renderer in renderers)
            {
                if (renderer)
                {
                    renderer.enabled = false;
                }
            }
            foreach (SpaceBreakableAsteroid spaceBreakableAsteroid in asteroids)
            {
                if (spaceBreakableAsteroid)
                {
                    spaceBreakableAsteroid.gameObject.SetActive(true);
                }
            }
        }
        chunkLoadedRef++;
    }

    public void RemoveChunkLoadedRef()
    {
        // Loads and unloads must pair up, because the swap back runs only when the count returns
        // exactly to zero.
        chunkLoadedRef--;
        if (chunkLoadedRef == 0)
        {
            foreach (Renderer renderer in renderers)
            {
                if (renderer)
                {
                    renderer.enabled = true;
                }
            }
            foreach (SpaceBreakableAsteroid spaceBreakableAsteroid in asteroids)
            {
                if (spaceBreakableAsteroid)
                {
                    spaceBreakableAsteroid.gameObject.SetActive(false);
                }
            }
            foreach (Fence fence in fences)
            {
                if (fence)
                {
                    // Each collected fence is recovered whenever the chunk fully unloads.
                    fence.ServerRecoverFence();
                }
            }
        }
    }

    public Vector2Int GetChunkPos()
    {
        return chunkPos;
    }
}
