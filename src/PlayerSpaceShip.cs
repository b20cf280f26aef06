/// <summary>
/// A space ship: a player vehicle flown by its PlayerSpaceShipMovement.
/// </summary>
public class PlayerSpaceShip : PlayerVehicle
{
}
