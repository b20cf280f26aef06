using System;
using UnityEngine;

/// <summary>
/// Marks a string field as the GUID of a world mission.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class WorldMissionAttribute : PropertyAttribute
{
}
