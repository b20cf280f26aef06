/*
 * Acts as one weighted, capped entry for choosing a room prefab by distance from the first room.
 * Init resets the remaining count, GetRndRoom returns null when the chance roll, quota, depth
 * range or empty prefab list rules it out, and Decrement spends one unit after a room is used.
 */
using System;
using UnityEngine;

[Serializable]
internal class SpaceRescueDungeonGeneratorRule
{
    [SerializeField] private SpaceRescueDungeonRoom[] potentialRoomPrefabs;

    /// <summary>
    /// -1 means unlimited, because Decrement never drops a negative count and only 0 blocks.
    /// </summary>
    [SerializeField] private int maxAllowed = -1;
    
    [Tooltip("The distance from the first room min")]
    [SerializeField] private int minDepth;
    
    [Tooltip("The distance from the first room max")]
    [SerializeField] private int maxDepth;
    
    [Range(0,1), SerializeField] private float chance = 1;

    private int unitsLeft;

    public void Init()
    {
        unitsLeft = maxAllowed;
    }
    
    public SpaceRescueDungeonRoom GetRndRoom(int currentDepth, System.Random random)
    {
        if(chance < 1)
            if(chance <= random.NextDouble())
                return null;

        // With maxAllowed 2, two Decrement calls reach 0 and stop this rule.
        if(unitsLeft == 0)
            return null;
        
        // Both bounds are inclusive: min 1 and max 3 accept depths 1, 2 and 3.
        if(currentDepth < minDepth || currentDepth > maxDepth)
            return null;

        if(potentialRoomPrefabs == null || potentialRoomPrefabs.Length == 0)
            return null;
        
        var rndRoom = random.Next(0, potentialRoomPrefabs.Length);
        return potentialRoomPrefabs[rndRoom];
    }

    public void Decrement()
    {
        if(unitsLeft > 0)
            unitsLeft--;
    }
}
