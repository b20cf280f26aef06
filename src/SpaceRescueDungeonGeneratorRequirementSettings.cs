/*
 * Passes a layout only if it has enough actual rooms for the player count.
 */
using System.Collections.Generic;
using UnityEngine;

class SpaceRescueDungeonGeneratorRequirementSettings : SpaceRescueDungeonGeneratorRequirement
{
    [Header("Settings")]
    [SerializeField] int minRequiredRooms = 10;
    [SerializeField] float perPlayerMultiplier = 1.2f;

    internal override bool IsRequirementsMet(List<ISpaceRescueDungeonRoom> spawnedRooms, List<ISpaceRescueDungeonRoom> actualRooms, SpaceRescueDungeonGeneratorInfo info)
    {
        // Each player beyond the first adds perPlayerMultiplier rooms, truncated; 3 players with
        // the defaults need 10 + (int)(2 * 1.2) = 12.
        return actualRooms.Count >= minRequiredRooms + (int)((info.playerCount - 1) * perPlayerMultiplier);
    }
}
