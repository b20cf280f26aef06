using HawkNetworking;

/// <summary>
/// A vehicle players drive: the networked object at the root of a car, ship or rover.
/// </summary>
public class PlayerVehicle : HawkNetworkBehaviour
{
    /// <summary>
    /// Removes the vehicle, for every peer when it is networked.
    /// </summary>
    public void DestroyGameObject()
    {
        if (networkObject != null)
            networkObject.Destroy();
        else
            Destroy(gameObject);
    }
}
