/*
 * On hitting a collider, after the base handling, stuns any player ship found among its parents,
 * using the projectile's velocity and a fixed value of 5.
 */
using UnityEngine;

class AsteroidDefenceSpaceProjectile : SpaceProjectile
{
    protected override void OnHitCollider(Collider collider, SpaceProjectileData syncData)
    {
        base.OnHitCollider(collider, syncData);

        var shipStun = collider.GetComponentInParent<PlayerSpaceShipStun>();
        if (shipStun)
        {
            shipStun.ServerStun(syncData.velocity, 5f);
        }
    }
}
