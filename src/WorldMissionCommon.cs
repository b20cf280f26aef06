using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A mission's identity and its variables: ints keyed by variable GUID, 0 until set. Mission
/// components set them (MissionCommonVarSetter) and test them (MissionCommonComponentRequirement);
/// every change is announced through WorldMissionManager.
/// </summary>
public class WorldMissionCommon : MonoBehaviour
{
    [SerializeField, WorldMission] private string missionGUIDStr;

    private Dictionary<string, int> variables = new Dictionary<string, int>();

    public Guid GetMissionGUID()
    {
        return Guid.TryParse(missionGUIDStr, out var guid) ? guid : Guid.Empty;
    }

    public int GetVariable(string variableGUIDStr)
    {
        return variableGUIDStr != null && variables.TryGetValue(variableGUIDStr, out int value) ? value : 0;
    }

    public void SetVariable(string variableGUIDStr, int value)
    {
        if (string.IsNullOrEmpty(variableGUIDStr) || variables.TryGetValue(variableGUIDStr, out int current) && current == value)
            return;

        variables[variableGUIDStr] = value;
        if (UnitySingleton<WorldMissionManager>.InstanceExists)
            UnitySingleton<WorldMissionManager>.GetRawInstance().OnMissionVariableChanged(this, variableGUIDStr, value);
    }
}
