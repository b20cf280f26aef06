/// <summary>
/// Keeps the status the game shows on the player's profile (a localisation key such as
/// "#Status_Space_ShipRaceJob").
/// </summary>
public class RichPresenceManager : UnitySingleton<RichPresenceManager>
{
    private string status;

    public void SetStatus_Display(string statusKey)
    {
        status = statusKey;
    }
}
