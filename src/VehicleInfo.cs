/*
 * Holds the players in a vehicle as an ordered list without repeats. The earliest added player
 * still present is reported as the driver, so removing that player makes the next one in line the
 * driver.
 */
using System.Collections.Generic;

/// <summary>
/// Who sits in an ActionEnterExitInteract, in seat order; the first is the driver.
/// </summary>
public class VehicleInfo
{
    private readonly List<PlayerController> controllersInVehicle = new List<PlayerController>();

    public List<PlayerControllerMessage> GetControllersInVehicle()
    {
        // Builds a fresh list of messages, so callers can keep or change it without touching the
        // seats.
        var messages = new List<PlayerControllerMessage>(controllersInVehicle.Count);
        foreach (var controller in controllersInVehicle)
            messages.Add(new PlayerControllerMessage(controller));
        return messages;
    }

    public bool IsPlayerInVehicle(PlayerController playerController)
    {
        return playerController && controllersInVehicle.Contains(playerController);
    }

    public PlayerController GetDriverController()
    {
        return controllersInVehicle.Count > 0 ? controllersInVehicle[0] : null;
    }

    internal int GetCount()
    {
        return controllersInVehicle.Count;
    }

    internal List<PlayerController> GetControllers()
    {
        // Returns the live list itself, so changes made through it skip the duplicate check in
        // Add.
        return controllersInVehicle;
    }

    internal void Add(PlayerController playerController)
    {
        if (!controllersInVehicle.Contains(playerController))
            controllersInVehicle.Add(playerController);
    }

    internal bool Remove(PlayerController playerController)
    {
        return controllersInVehicle.Remove(playerController);
    }
}
