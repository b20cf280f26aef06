/*
 * Holds the start-room, corridor and ordered rule lists used to pick room prefabs. Init must run
 * before each generation so every rule's quota starts again from maxAllowed. GetRndRoom tries the
 * rules in order and returns the first prefab found, along with the rule that produced it, so the
 * caller can Decrement that rule.
 */
using System;
using UnityEngine;

[Serializable]
internal class SpaceRescueDungeonGeneratorRules
{
    [SerializeField] private SpaceRescueDungeonRoom[] potentialStartRoomPrefabs;
    
    [SerializeField] private SpaceRescueDungeonGeneratorRule[] rules;

    [SerializeField] private SpaceRescueDungeonRoom[] potentialCorridorsPrefabs;

    public void Init()
    {
        foreach (var rule in rules)
        {
            rule.Init();
        }
    }

    public SpaceRescueDungeonRoom GetRndCorridorRoom(System.Random random)
    {
        if (potentialCorridorsPrefabs == null || potentialCorridorsPrefabs.Length == 0)
        {
            return null;
        }
        int start = random.Next(0, potentialCorridorsPrefabs.Length);
        return potentialCorridorsPrefabs[start];
    }
    
    public SpaceRescueDungeonRoom GetRndStartRoom(System.Random random)
    {
        if (potentialStartRoomPrefabs == null || potentialStartRoomPrefabs.Length == 0)
        {
            return null;
        }
        int start = random.Next(0, potentialStartRoomPrefabs.Length);
        return potentialStartRoomPrefabs[start];
    }
    
    public SpaceRescueDungeonRoom GetRndRoom(int currentDepth, System.Random random, out SpaceRescueDungeonGeneratorRule outRule)
    {
        // A failing rule can still use up a chance roll, so rule order changes the seeded random
        // sequence as well as priority.
        foreach (var spaceRescueDungeonGeneratorRules in rules)
        {
            // The out parameter is set before each attempt so the matching rule comes back with
            // the room.
            outRule = spaceRescueDungeonGeneratorRules;
            var room = spaceRescueDungeonGeneratorRules.GetRndRoom(currentDepth, random);
            if (room)
            {
                return room;
            }
        }

        // When no rule matches, null is returned for both the rule and the room.
        outRule = null;
        return null;
    }
}
