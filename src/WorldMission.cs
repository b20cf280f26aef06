/// <summary>
/// A mission in the world: active while it is enabled, found by its GUID through
/// WorldMissionManager.GetActiveMission.
/// </summary>
public class WorldMission : WorldMissionCommon
{
    protected virtual void OnEnable()
    {
        UnitySingleton<WorldMissionManager>.Instance.AssignMission(this);
    }

    protected virtual void OnDisable()
    {
        if (UnitySingleton<WorldMissionManager>.InstanceExists)
            UnitySingleton<WorldMissionManager>.GetRawInstance().UnassignMission(this);
    }
}
