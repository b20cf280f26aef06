/// <summary>
/// What road traffic asks of a player vehicle it meets: whether its horn is sounding.
/// </summary>
public interface IPlayerVehicleRoadAI
{
    bool IsHornToggle();

    bool IsHornOn();
}
