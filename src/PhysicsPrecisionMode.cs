/// <summary>
/// How finely the server steps physics: Half runs it at half the rate.
/// </summary>
public enum PhysicsPrecisionMode
{
    Full,
    Half
}
