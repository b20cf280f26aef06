/*
 * Checks that a generated layout holds an allowed number of chosen room prefabs. Each data entry
 * counts the spawned rooms whose prefab is in its list, and the component passes only if every
 * entry's count is in range.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
struct SpaceRescueDungeonGeneratorRequirementRoomsData
{
    [Header("Must have between min/max of any of these rooms")]
    [SerializeField] SpaceRescueDungeonRoom[] potentialRoomPrefabs;
    [SerializeField] int minRoomCount;
    [SerializeField] int maxRoomCount;

    internal bool HasMetRequirement(List<ISpaceRescueDungeonRoom> spawnedRooms)
    {
        int spawnedRoomCount = 0;
        
        foreach (ISpaceRescueDungeonRoom spawnedRoom in spawnedRooms)
        {
            // Only SpaceRescueDungeonGeneratorFakeRoom entries count, matched by prefab reference;
            // with potential {A, B} and spawned fakes A, A, C the count is 2.
            if (spawnedRoom is SpaceRescueDungeonGeneratorFakeRoom fakeRoom && Array.IndexOf(potentialRoomPrefabs, fakeRoom.GetRoomPrefab()) > -1)
			{
                ++spawnedRoomCount;
            }
        }

        // Both bounds are inclusive: min 1 and max 2 accept a count of 1 or 2.
        return spawnedRoomCount >= minRoomCount && spawnedRoomCount <= maxRoomCount;
    }
}

class SpaceRescueDungeonGeneratorRequirementRooms : SpaceRescueDungeonGeneratorRequirement
{
    [SerializeField] SpaceRescueDungeonGeneratorRequirementRoomsData[] roomsDatas;

    internal override bool IsRequirementsMet(List<ISpaceRescueDungeonRoom> spawnedRooms, List<ISpaceRescueDungeonRoom> actualRooms, SpaceRescueDungeonGeneratorInfo info)
    {
        // With no entries configured there is no constraint.
        if (roomsDatas == null)
        {
            return true;
        }
        
        foreach (SpaceRescueDungeonGeneratorRequirementRoomsData requirementsData in roomsDatas)
		{
			if (!requirementsData.HasMetRequirement(spawnedRooms))
			{
                return false;
            }
        }

        return true;
	}
}
