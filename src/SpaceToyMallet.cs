/*
 * Mallet toy that snaps into a player's hand on grab and smashes what it hits while held. A first
 * grab runs a coroutine that re-seats the mallet in the hand. Grab and release events turn the
 * holding flag and upper-arm collision ignoring on and off. While holding, the hit trigger knocks
 * out ragdolls or flings rigidbodies along a set direction. Each hit that reaches a rigidbody or a
 * character sends an RPC that plays a pooled smash effect on every client.
 */
using System.Collections;
using System.Collections.Generic;
using HawkNetworking;
using UnityEngine;
using UnityEngine.Events;

[RequireComponent(typeof(GrabStat))]
public class SpaceToyMallet : HawkNetworkSubBehaviour
{
	private byte RPC_CLIENT_HIT;

	[SerializeField]
	private BaseParticle smashFXPrefab;

	[SerializeField]
	private Transform snapTransform;

	[SerializeField]
	private ColliderTriggerEvent hitTrigger;

	[SerializeField]
	private Transform smashFXTransform;

	[SerializeField]
	private Transform forceVector;

	[SerializeField]
	private float force = 10f;

	private Coroutine snapCoroutine;

	private bool bHolding;

	/// <summary>
	/// Despite the name, holds the Time.time of the last hit, used for the hit cooldown.
	/// </summary>
	private float timeSinceLastHit;

	/// <summary>
	/// Lazily created scratch list, refilled and cleared on every hit, so no rigidbodies carry over
	/// between hits.
	/// </summary>
	private List<Rigidbody> rigidbodies;

	private GrabStat grabStat;

	private static readonly WaitForFixedUpdate FixedUpdate = new WaitForFixedUpdate();

	public override void RegisterRPCs(HawkNetworkObject networkObject)
	{
		base.RegisterRPCs(networkObject);
		RPC_CLIENT_HIT = networkObject.RegisterRPC(ClientHit, RPCValidateMask.Server);
	}

	public override void NetworkStart(HawkNetworkObject networkObject)
	{
		base.NetworkStart(networkObject);
		// Grab events drive snapping and the holding flag; the hit trigger only acts while
		// holding.
		grabStat = GetComponent<GrabStat>();
		grabStat.onFirstGrab += OnFirstGrab;
		grabStat.onLastRelease += OnLastRelease;
		hitTrigger.onTriggerEnter.AddListener(OnHitTriggerEnter);
	}

	private void OnDestroy()
	{
		rigidbodies = null;
		grabStat = null;
	}

	private void OnHitTriggerEnter(ColliderTriggerEvent triggerEvent, Collider collider)
	{
		// Hits need the mallet held and a non-trigger collider, and are at least 0.2 s apart. For
		// example, a hit at 5.0 s blocks all entries until after 5.2 s.
		if (bHolding && !collider.isTrigger && Time.time - timeSinceLastHit > 0.2f)
		{
			timeSinceLastHit = Time.time;
			if (rigidbodies == null)
			{
				rigidbodies = new List<Rigidbody>();
			}
			RagdollController ragdoll = collider.GetComponentInParent<RagdollController>();
			if (ragdoll)
			{
				ragdoll.Knockout();
				// A ragdoll is knocked out first, then all its rigidbodies are gathered so the
				// whole body gets launched.
				ragdoll.GetComponentsInChildren(rigidbodies);
			}
			else if (collider.attachedRigidbody)
			{
				collider.attachedRigidbody.GetComponentInParent<Rigidbody>().GetComponentsInChildren(rigidbodies);
			}
			if (forceVector)
			{
				// Every gathered body gets the same velocity: with force 10, that is 10 units/s
				// along forceVector's forward, replacing any current motion.
				Vector3 velocity = forceVector.transform.forward * force;
				foreach (Rigidbody rigidbody in rigidbodies)
				{
					rigidbody.velocity = velocity;
				}
			}
			// Effects play only if something physical or a character was struck; bare static
			// colliders make no smash.
			if (rigidbodies.Count > 0 || collider.GetComponentInParent<CharacterCustomize>())
			{
				WorldDynamicObject worldDynamicObject = collider.GetComponentInParent<WorldDynamicObject>();
				if (worldDynamicObject)
				{
					worldDynamicObject.ForceReplacement();
				}
				networkObject.SendRPC(RPC_CLIENT_HIT, RPCRecievers.All);
			}
			rigidbodies.Clear();
		}
	}

	private void ClientHit(HawkNetReader reader, HawkRPCInfo info)
	{
		StartCoroutine(PlaySmashFX());
	}

	private IEnumerator PlaySmashFX()
	{
		// Effects come from a pool and are returned to it after playing instead of being
		// destroyed.
		BaseParticle fx = UnitySingleton<ParticleManager>.Instance.Pop(smashFXPrefab);
		if (smashFXTransform)
		{
			fx.transform.parent = smashFXTransform;
			fx.transform.localPosition = Vector3.zero;
			fx.transform.localRotation = Quaternion.identity;
		}
		fx.Play();
		// Waits one frame so IsPlaying reflects the started effect before polling it.
		yield return null;
		while (fx && fx.IsPlaying())
		{
			yield return null;
		}
		// The effect may be destroyed while playing; only a surviving instance goes back to the
		// pool.
		if (fx)
		{
			UnitySingleton<ParticleManager>.Instance.Push(smashFXPrefab, fx);
		}
	}

	/// <summary>
	/// Releases the hand, waits one physics step, then rotates and places the mallet so
	/// snapTransform sits on the hand anchor, and grabs again at that point. The left hand gets
	/// -30° and the right hand +30° around the anchor's forward axis.
	/// </summary>
	private IEnumerator Snap(RagdollHandJoint handJoint)
	{
		handJoint.ForceUngrab();
		if (!snapTransform)
		{
			snapTransform = base.transform;
		}
		yield return new WaitForFixedUpdate();
		Rigidbody component = GetComponent<Rigidbody>();
		if (snapTransform && handJoint && component)
		{
			Vector3 position = handJoint.GetAnchorTransform().position;
			if (handJoint.GetPlayerCharacter().GetPlayerBody().GetLeftHand() == handJoint)
			{
				component.transform.rotation = handJoint.GetAnchorTransform().rotation * Quaternion.AngleAxis(-30f, handJoint.GetAnchorTransform().forward);
			}
			else
			{
				component.transform.rotation = handJoint.GetAnchorTransform().rotation * Quaternion.AngleAxis(30f, handJoint.GetAnchorTransform().forward);
			}
			component.rotation = component.transform.rotation;
			// Offset from the mallet's origin to its snap point. For example, with the origin at
			// (0,0,0) and the snap point at (0,0.5,0), the body moves to the anchor minus
			// (0,0.5,0), so the snap point lands on the anchor.
			Vector3 snapOffset = snapTransform.position - base.transform.position;
			component.transform.position = (component.position = position - snapOffset);
			// Cleared velocities stop leftover motion from the release from carrying into the new
			// grab.
			component.velocity = Vector3.zero;
			component.angularVelocity = Vector3.zero;
			handJoint.ForceGrab(snapTransform.gameObject, snapTransform.transform.localPosition, true);
		}
		snapCoroutine = null;
	}

	private void OnFirstGrab(PlayerCharacter character, RagdollHandJoint handJoint)
	{
		// With no snap running, a first grab only starts the snap and returns. Holding begins when
		// a first grab comes while snapCoroutine is still set, such as the re-grab made inside
		// Snap.
		if (snapCoroutine == null)
		{
			snapCoroutine = StartCoroutine(Snap(handJoint));
			return;
		}
		bHolding = true;
		Collider[] colliders = GetComponentsInChildren<Collider>();
		// Keeps the holder's upper arm from colliding with the mallet's own colliders.
		handJoint.SetIgnoreUpperArmColliders(bIgnore: true, colliders);
	}

	private void OnLastRelease(PlayerCharacter character, RagdollHandJoint handJoint)
	{
		// Undoes the collider ignoring only if a snap is pending or the mallet was held, then
		// stops hits.
		if (snapCoroutine != null || bHolding)
		{
			Collider[] colliders = GetComponentsInChildren<Collider>();
			handJoint.SetIgnoreUpperArmColliders(bIgnore: false, colliders);
			bHolding = false;
		}
	}
}
