using System;
using UnityEngine;

/// <summary>
/// A set of mission variable conditions, met when every one is (so an empty set is met).
/// </summary>
[Serializable]
public class MissionCommonComponentRequirements
{
    [SerializeField] private MissionCommonComponentRequirement[] requirements;

    public bool IsRequirementsMet()
    {
        if (requirements != null)
        {
            foreach (var requirement in requirements)
            {
                if (requirement != null && !requirement.IsRequirementsMet())
                    return false;
            }
        }
        return true;
    }

    /// <summary>
    /// The callback hears the variable changes of every mission the conditions name; with bInvokeNow
    /// it is also called once per condition at once.
    /// </summary>
    public void SetupVariableChangeCallback(Action<WorldMissionCommon, string, int> callback, bool bInvokeNow)
    {
        if (requirements == null)
            return;

        foreach (var requirement in requirements)
            requirement?.SetupVariableChangeCallback(callback, bInvokeNow);
    }

    public void UnsetupVariableChangeCallback(Action<WorldMissionCommon, string, int> callback)
    {
        if (requirements == null)
            return;

        foreach (var requirement in requirements)
            requirement?.UnsetupVariableChangeCallback(callback);
    }
}
