/*
 * Destroys or kills whatever falls into the puzzle's death volume. Dynamic objects and vehicles
 * vanish, player characters are killed, and anything under a moving platform calls HitDeath on
 * that platform and has it disabled.
 */
using HawkNetworking;
using UnityEngine;

public class AlienSecretGravityPuzzleDeathArea : HawkNetworkSubBehaviour {
    private void OnTriggerEnter(Collider other) {
        // Trigger colliders are skipped, so only solid colliders count.
        if (other.isTrigger) {
            return;
        }
        HawkNetworkBehaviour networkBehaviour = other.GetComponentInParent<HawkNetworkBehaviour>();
        if (!networkBehaviour || networkBehaviour.networkObject == null) {
            return;
        }

        if (networkBehaviour is DynamicObject ||
            networkBehaviour is PlayerVehicle) {
            VanishComponent.VanishAndDestroy(networkBehaviour.gameObject);
        } else if (networkBehaviour is PlayerCharacter) {
            (networkBehaviour as PlayerCharacter).Kill();
        } else {
            AlienSecretGravityPuzzleMovingPlatform movingPlatform = networkBehaviour.GetComponentInParent<AlienSecretGravityPuzzleMovingPlatform>();
            // Checking that the platform is still active stops several colliders of one platform
            // from reporting it twice.
            if (movingPlatform && movingPlatform.gameObject.activeInHierarchy) {
                movingPlatform.HitDeath();
                movingPlatform.gameObject.SetActive(false);
            }
        }
    }
}
