/*
 * Plain value type holding counts of fires, wobblies and players.
 */
using System;

using UnityEngine;
using UnityEngine.Events;

using Random = System.Random;

using HawkNetworking;

public struct SpaceRescueDungeonGeneratorInfo
{
    public int amountOfFires;
    public int amountOfWobblies;

    public int playerCount;
}
