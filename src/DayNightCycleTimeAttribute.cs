using System;
using UnityEngine;

/// <summary>
/// Marks a float field as a time of day in hours (0 to 24), as DayNightCycle counts it.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class DayNightCycleTimeAttribute : PropertyAttribute
{
}
