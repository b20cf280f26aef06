/*
 * Serializable pairing of an addressable food prefab with a robot node.
 */
using System;

using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Events;

[Serializable]
struct SpaceDinerJobDrinkRobotFoodData
{
    public AssetReference foodItemPrefab;
    public SpaceDinerJobDrinkRobotNode startNode;
}
