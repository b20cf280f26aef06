/// <summary>
/// Sets the rich presence status to the space suitcase delivery job key whenever this delivery
/// mission applies rich presence.
/// </summary>
public class SuitcaseDeliveryJobMission : DeliveryJobMission
{
    private const string Key_Status_SpaceSuitcaseDeliveryJob = "#Status_Space_SuitcaseDeliveryJob";
    
    public override void ApplyRichPresence()
    {
        UnitySingleton<RichPresenceManager>.Instance.SetStatus_Display(Key_Status_SpaceSuitcaseDeliveryJob);
    }
}
