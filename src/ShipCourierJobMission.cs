/// <summary>
/// Reports the ship courier job status key to the rich presence manager whenever rich presence is
/// applied for this delivery mission.
/// </summary>
public class ShipCourierJobMission : DeliveryJobMission
{
    const string Key_Status_ShipCourierJob = "#Status_Space_ShipCourierJob";

    public override void ApplyRichPresence()
    {
        UnitySingleton<RichPresenceManager>.Instance.SetStatus_Display(Key_Status_ShipCourierJob);
    }
}
