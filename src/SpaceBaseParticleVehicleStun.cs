/*
 * A particle effect that stuns ships and ragdolls around it when it plays. On the server, Play
 * finds colliders on the Vehicle and Ragdoll layers within a radius scaled by the x scale,
 * skipping colliders on the effect's own parents, and passes each to Hit. Every instance also
 * rumbles local players who stand within twice that radius.
 */
using HawkNetworking;
using UnityEngine;

public class SpaceBaseParticleVehicleStun : BaseParticle
{
	[SerializeField]
	PlayerRumbleDataScriptableObject rumbleData = null;
	[SerializeField]
	float stunRadius = 10.0f;
	[SerializeField]
	float stunForce = 2.0f;
	[SerializeField]
	float stunSeconds = 5.0f;

	public override void Play(System.Action<FMOD.Studio.EventInstance> onPrePlaySound = null)
	{
		base.Play(onPrePlaySound);

		// Only the x scale counts: a radius of 10 at scale 1.5 reaches 15 units.
		float stunRadius = this.stunRadius * transform.localScale.x;
		if (HawkNetworkManager.DefaultInstance.IsServer())
		{
			int layerMask = LayerMask.GetMask(new string[] { "Vehicle", "Ragdoll" });
			Collider[] hits = Physics.OverlapSphere(transform.position, stunRadius, layerMask, QueryTriggerInteraction.Ignore);
			foreach (Collider hit in hits)
			{
				// IsChildOf is also true for the same transform, so colliders on the object
				// carrying this effect, or on its parents, are never hit.
				if (transform.IsChildOf(hit.transform))
					continue;

				Hit(hit);
			}
		}

		if (rumbleData)
		{
			// Squared so it can be compared with sqrMagnitude: radius 10 gives a 20-unit reach and
			// a threshold of 400.
			float sqrDist = (stunRadius * 2.0f) * (stunRadius * 2.0f);
			PlayerController[] locals = UnitySingleton<GameInstance>.Instance.GetPlayerControllers();
			foreach (PlayerController local in locals)
			{
				if (local.IsLocal())
				{
					Transform playerTransform = local.GetPlayerTransform();
					if (playerTransform)
					{
						Vector3 dif = transform.position - playerTransform.position;
						if (dif.sqrMagnitude <= sqrDist)
						{
							rumbleData.PlayOneShot(local);
						}
					}
				}
			}
		}
	}

	protected virtual void Hit(Collider hit)
	{
		// A ship with several colliders in range is hit once per collider; the 0.1 s throttle in
		// ServerStun drops the repeats.
		PlayerSpaceShipStun ship = hit.GetComponentInParent<PlayerSpaceShipStun>();
		if (ship)
		{
			// The push points from the effect toward the ship's bounds centre, with length
			// stunForce.
			Vector3 direction = (ship.GetCenterOfShip() - transform.position).normalized;
			ship.ServerStun(direction * stunForce, stunSeconds);
		}

		RagdollController ragdoll = hit.GetComponentInParent<RagdollController>();
		if (ragdoll)
		{
			ragdoll.Ragdoll();
		}
	}

	private void OnDrawGizmosSelected()
	{
		Gizmos.color = Color.red;
		Gizmos.DrawWireSphere(transform.position, stunRadius * transform.localScale.x);
	}
}
