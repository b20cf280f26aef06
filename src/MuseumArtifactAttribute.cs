using System;
using UnityEngine;

/// <summary>
/// Marks a string field (or string array) as museum artifact ids, as WorldMissionMuseum records them.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class MuseumArtifactAttribute : PropertyAttribute
{
}
