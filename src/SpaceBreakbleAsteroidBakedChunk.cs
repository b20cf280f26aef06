/*
 * Gathers one chunk's breakable asteroids and its mesh combine instances grouped by material.
 * Callers add to it, then enumerate the material groups or take the asteroids as an array.
 */
using System.Collections.Generic;
using UnityEngine;

internal class SpaceBreakbleAsteroidBakedChunk
{
    private List<SpaceBreakableAsteroid> asteroids = new List<SpaceBreakableAsteroid>();

    private Dictionary<Material, List<CombineInstance>> combinedInstancesDic = new Dictionary<Material, List<CombineInstance>>();

    public void AddAsteroid(SpaceBreakableAsteroid asteroid)
    {
        asteroids.Add(asteroid);
    }

    public void Add(Material material, CombineInstance combineInstance)
    {
        if (combinedInstancesDic.TryGetValue(material, out var instances))
        {
            instances.Add(combineInstance);
            return;
        }
        // The first instance for a material starts a new list; later ones are appended to it.
        combinedInstancesDic[material] = new List<CombineInstance> { combineInstance };
    }

    /// <summary>
    /// Lets foreach walk the material groups; adding to the chunk during the walk throws from the
    /// dictionary.
    /// </summary>
    public IEnumerator<KeyValuePair<Material, List<CombineInstance>>> GetEnumerator()
    {
        foreach (KeyValuePair<Material, List<CombineInstance>> pair in combinedInstancesDic)
        {
            yield return pair;
        }
    }

    public SpaceBreakableAsteroid[] GetAsteroids()
    {
        return asteroids.ToArray();
    }
}
