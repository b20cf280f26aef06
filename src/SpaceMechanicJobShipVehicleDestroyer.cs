/*
 * Destroys the player vehicle that owns any collider entering this object's trigger.
 */
using UnityEngine;

public class SpaceMechanicJobShipVehicleDestroyer : MonoBehaviour
{
    private void OnTriggerEnter(Collider other)
    {
        PlayerVehicle vehicle = other.GetComponentInParent<PlayerVehicle>();
        if (vehicle)
        {
            vehicle.DestroyGameObject();
        }
    }
}
