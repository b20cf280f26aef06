/*
 * Gravity area for the ball puzzle that pushes each tracked rigidbody with gravity enabled, and
 * can leave player characters out.
 */
using HawkNetworking;
using UnityEngine;

public class AlienSecretGravityPuzzleBallGravityArea : GravityArea {
    [SerializeField]
    bool bIsAllowedPlayer = true;

    protected override void UpdateGravity() {
        foreach (GravityRigidbody gravityRigidbody in gravityRigidbodies) {
            Rigidbody rigidbody = gravityRigidbody.GetRigidbody();
            if (rigidbody.useGravity) {
                var forceGravity = GetForceGravity(rigidbody.position);
                // Woken first so that a sleeping body is moved by the applied velocity.
                rigidbody.WakeUp();
                gravityRigidbody.ApplyVelocity(forceGravity);
            }
        }
    }

    protected override bool IsAllowed(HawkNetworkBehaviour networkBehaviour) {
        // Players are refused only when bIsAllowedPlayer is off; everything else follows the base
        // rule.
        if (!bIsAllowedPlayer && networkBehaviour is PlayerCharacter) {
            return false;
        }
        return base.IsAllowed(networkBehaviour);
    }
}
