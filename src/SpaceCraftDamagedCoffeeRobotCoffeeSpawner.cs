/*
 * Two serializable pairings, each linking a dialog-driving mission component (an interact action
 * or a cutscene) with an int named spawnOnDialogIndex.
 */
using System;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.AddressableAssets;

using HawkNetworking;
using UnityEngine.Events;

[Serializable]
struct SpaceCraftDamaged_CoffeeRobotCoffeeSpawner_Interact
{
    public MissionCommonComponentActionInteractMissionDialog interact;
    public int spawnOnDialogIndex;
}

[Serializable]
struct SpaceCraftDamaged_CoffeeRobotCoffeeSpawner_Cutscene
{
    public MissionCommonComponentCutscene cutscene;
    public int spawnOnDialogIndex;
}
