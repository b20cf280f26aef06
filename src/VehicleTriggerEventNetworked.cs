/// <summary>
/// A vehicle trigger whose enters and exits every peer hears, not only the one that runs the
/// vehicle's physics. This machine runs the physics of every vehicle, so it hears them itself.
/// </summary>
public class VehicleTriggerEventNetworked : VehicleTriggerEvent
{
}
