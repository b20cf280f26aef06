/*
 * Single-method callback contract for projectile hits, returning a bool to its caller.
 */
using HawkNetworking;
using UnityEngine;

internal interface ISpaceProjectileCallback
{
    internal bool OnSpaceProjectileHit(SpaceProjectile projectile);
}
