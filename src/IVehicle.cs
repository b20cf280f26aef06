/// <summary>
/// Marks an object that players ride in.
/// </summary>
public interface IVehicle
{
}
