/*
 * Base for generator checks that each decide whether a generated dungeon layout passes.
 */
using System.Collections.Generic;
using UnityEngine;

abstract class SpaceRescueDungeonGeneratorRequirement : MonoBehaviour
{
    internal abstract bool IsRequirementsMet(List<ISpaceRescueDungeonRoom> spawnedRooms, List<ISpaceRescueDungeonRoom> actualRooms, SpaceRescueDungeonGeneratorInfo info);
}
