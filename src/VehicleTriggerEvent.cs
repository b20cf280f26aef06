using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A trigger that keeps the list of player vehicles inside it. A vehicle counts once however many
/// of its colliders are in, enters with its first collider and leaves with its last; a vehicle
/// destroyed inside drops out of the list.
/// </summary>
public class VehicleTriggerEvent : MonoBehaviour
{
    private readonly List<PlayerVehicle> vehicles = new List<PlayerVehicle>();
    private readonly Dictionary<PlayerVehicle, int> colliderCounts = new Dictionary<PlayerVehicle, int>();

    public event Action<PlayerVehicle> onVehicleEntered;
    public event Action<PlayerVehicle> onVehicleExited;

    private void OnTriggerEnter(Collider other)
    {
        PlayerVehicle vehicle = other.GetComponentInParent<PlayerVehicle>();
        if (!vehicle)
        {
            return;
        }

        colliderCounts.TryGetValue(vehicle, out int count);
        colliderCounts[vehicle] = count + 1;
        if (count == 0)
        {
            vehicles.Add(vehicle);
            onVehicleEntered?.Invoke(vehicle);
        }
    }

    private void OnTriggerExit(Collider other)
    {
        PlayerVehicle vehicle = other.GetComponentInParent<PlayerVehicle>();
        if (!vehicle || !colliderCounts.TryGetValue(vehicle, out int count))
        {
            return;
        }

        if (count > 1)
        {
            colliderCounts[vehicle] = count - 1;
            return;
        }

        colliderCounts.Remove(vehicle);
        vehicles.Remove(vehicle);
        onVehicleExited?.Invoke(vehicle);
    }

    private void FixedUpdate()
    {
        // A destroyed vehicle sends no exit.
        for (int i = vehicles.Count - 1; i >= 0; i--)
        {
            if (!vehicles[i])
            {
                colliderCounts.Remove(vehicles[i]);
                vehicles.RemoveAt(i);
            }
        }
    }

    /// <summary>
    /// The live list: it changes as vehicles come and go.
    /// </summary>
    public List<PlayerVehicle> GetVehicles()
    {
        return vehicles;
    }
}
