using HawkNetworking;

/// <summary>
/// A vehicle players drive: the networked object at the root of a car, ship or rover.
/// </summary>
public class PlayerVehicle : HawkNetworkBehaviour
{
}
