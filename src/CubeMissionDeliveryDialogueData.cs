/*
 * Serializable dialogue step: an animation before the dialog, the dialog itself, an animation
 * after it, and variable setters for completion.
 */
using System;

using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.UI;

[Serializable]
struct CubeMissionDeliveryDialogueData
{
    public MissionCommonComponentAnimation preDialogAnimation;
    public MissionDialogScriptableObject dialog;
    public MissionCommonComponentAnimation postDialogAnimation;
    public MissionCommonVarSetter[] completedVarSetters;
}
