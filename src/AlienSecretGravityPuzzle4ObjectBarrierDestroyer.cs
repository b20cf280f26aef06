/*
 * Trigger volume that works only on the server. When the network behaviour of a player vehicle or
 * dynamic object enters it, that object goes to VanishComponent.VanishAndDestroy and is then
 * deactivated; every other object is ignored.
 */
using HawkNetworking;
using UnityEngine;

public class AlienSecretGravityPuzzle4ObjectBarrierDestroyer : MonoBehaviour
{
    private void OnTriggerEnter(Collider other)
    {
        if(!HawkNetworkManager.DefaultInstance.IsServer())
            return;

        // Entering colliders that are themselves triggers are skipped, so only solid bodies count.
        if(other.isTrigger)
            return;

        HawkNetworkBehaviour hnb = other.GetComponentInParent<HawkNetworkBehaviour>();
        if(hnb != null && hnb.gameObject.activeInHierarchy && hnb.networkObject != null)
        {
            if(hnb is PlayerVehicle vehicle)
            {
                VanishComponent.VanishAndDestroy(hnb.gameObject);
            }
            else if(hnb is DynamicObject dynObj)
            {
                VanishComponent.VanishAndDestroy(hnb.gameObject);
            }
            else
            {
                return;
            }

            // Reached only for the two handled types, because every other type returns above;
            // deactivation hides the object at once.
            hnb.gameObject.SetActive(false);
        }
    }
}
