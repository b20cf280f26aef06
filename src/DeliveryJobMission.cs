/// <summary>
/// A job in which the players carry something to where it is wanted; each kind of delivery says
/// its own status.
/// </summary>
public class DeliveryJobMission : JobMission
{
}
