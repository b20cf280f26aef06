using System;
using UnityEngine;

/// <summary>
/// One condition on a mission variable: met when the mission is active and its variable compares
/// to value as asked. One with no mission set is always met.
/// </summary>
[Serializable]
public class MissionCommonComponentRequirement
{
    public enum Comparison
    {
        Equal,
        NotEqual,
        GreaterOrEqual,
        Less
    }

    [SerializeField, WorldMission] private string missionGUIDStr;
    [SerializeField] private string variableGUIDStr;
    [SerializeField] private Comparison comparison;
    [SerializeField] private int value;

    public bool IsRequirementsMet()
    {
        if (!Guid.TryParse(missionGUIDStr, out var guid))
            return true;

        var mission = UnitySingleton<WorldMissionManager>.Instance.GetActiveMission(guid);
        if (!mission)
            return false;

        int current = mission.GetVariable(variableGUIDStr);
        switch (comparison)
        {
            case Comparison.NotEqual:
                return current != value;
            case Comparison.GreaterOrEqual:
                return current >= value;
            case Comparison.Less:
                return current < value;
            default:
                return current == value;
        }
    }

    /// <summary>
    /// The callback hears every variable change of the mission; with bInvokeNow it is also called
    /// at once with the variable's current value.
    /// </summary>
    public void SetupVariableChangeCallback(Action<WorldMissionCommon, string, int> callback, bool bInvokeNow)
    {
        if (!Guid.TryParse(missionGUIDStr, out var guid))
            return;

        var manager = UnitySingleton<WorldMissionManager>.Instance;
        manager.AddVariableChangeCallback(guid, callback);
        if (bInvokeNow)
        {
            var mission = manager.GetActiveMission(guid);
            callback(mission, variableGUIDStr, mission ? mission.GetVariable(variableGUIDStr) : 0);
        }
    }

    public void UnsetupVariableChangeCallback(Action<WorldMissionCommon, string, int> callback)
    {
        if (Guid.TryParse(missionGUIDStr, out var guid) && UnitySingleton<WorldMissionManager>.InstanceExists)
            UnitySingleton<WorldMissionManager>.GetRawInstance().RemoveVariableChangeCallback(guid, callback);
    }
}
