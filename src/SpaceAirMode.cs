/// <summary>
/// Two states: whether a space has no air or has air.
/// </summary>
enum SpaceAirMode
{
    NoAir,
    Air
}
