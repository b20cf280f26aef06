using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The museum mission: it records which artifacts have been found.
/// </summary>
public class WorldMissionMuseum : WorldMission
{
    [SerializeField, MuseumArtifact] private List<string> foundArtifacts = new List<string>();

    public bool HasFound(string artifact)
    {
        return foundArtifacts.Contains(artifact);
    }
}
