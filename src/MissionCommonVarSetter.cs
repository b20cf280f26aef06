using System;
using UnityEngine;

/// <summary>
/// Sets one variable of an active mission to value. Mission progress moves forward: a plain Apply
/// leaves a variable that already holds more; Apply(true) sets it whatever it holds.
/// </summary>
[Serializable]
public class MissionCommonVarSetter
{
    [SerializeField, WorldMission] private string missionGUIDStr;
    [SerializeField] private string variableGUIDStr;
    [SerializeField] private int value = 1;

    public bool IsMissionActive()
    {
        return GetMission();
    }

    public void Apply()
    {
        Apply(false);
    }

    public void Apply(bool bForce)
    {
        var mission = GetMission();
        if (!mission || string.IsNullOrEmpty(variableGUIDStr))
            return;

        if (bForce || mission.GetVariable(variableGUIDStr) < value)
            mission.SetVariable(variableGUIDStr, value);
    }

    private WorldMission GetMission()
    {
        if (!Guid.TryParse(missionGUIDStr, out var guid))
            return null;
        return UnitySingleton<WorldMissionManager>.Instance.GetActiveMission(guid);
    }
}
