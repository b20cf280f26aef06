/*
 * Locks the puzzle ball into a single hole when it enters a trigger, and this runs only on the
 * server. The trigger listener is attached in NetworkStart. On entry the server snaps the ball to
 * the trigger's pose, marks it locked on the puzzle, broadcasts the lock-in RPC that plays sounds
 * on every peer, and calls ServerSpawnKey on each non-null key holder.
 */
using UnityEngine;
using HawkNetworking;

public class AlienTransporterBallPuzzleSingleHole : HawkNetworkSubBehaviour {
	private byte RPC_CLIENT_LOCKED_IN;

	[SerializeField]
	private MissionCommonComponentRequirements puzzleCompleteRequirements;
	[SerializeField]
	private ColliderTriggerEvent triggerEvent;
	[SerializeField]
	private AlienTransporterBallPuzzle ballPuzzle;
	[SerializeField]
	private AlienTransporterBallPuzzleKeyHolder[] keyHolders;

	[SerializeField]
	[FMODUnity.EventRef]
	private string lockedInOneshot = "event:/Objects_Space/AlienTestsMission/Objects_Space_AlienTests_OrbPuzzle_Orb_LockIn";
	[SerializeField]
	[FMODUnity.EventRef]
	private string completed = "event:/Objects_Space/AlienTestsMission/Objects_Space_AlienTests_OrbPuzzle_PuzzleComplete";

	public override void RegisterRPCs(HawkNetworkObject networkObject) {
		base.RegisterRPCs(networkObject);
        RPC_CLIENT_LOCKED_IN = networkObject.RegisterRPC(ClientLockedIn, RPCValidateMask.NONE);
	}

	public override void NetworkStart(HawkNetworkObject networkObject) {
		base.NetworkStart(networkObject);
		triggerEvent.onTriggerEnter.AddListener(OnColliderTriggerEnter);
	}

	private void OnColliderTriggerEnter(ColliderTriggerEvent triggerEvent, Collider collider) {
		if (networkObject == null || !networkObject.IsServer()) {
			return;
		}

		if (ballPuzzle) {
			HawkNetworkBehaviour ballInstance = ballPuzzle.GetBallInstance();
			if (!ballInstance) {
				return;
			}

			// Colliders belonging to anything other than the current ball instance are ignored,
			// and the lock check lets the sequence run only while the puzzle reports the ball
			// unlocked.
			if (collider.GetComponentInParent<HawkNetworkBehaviour>() == ballInstance && !ballPuzzle.IsBallLocked()) {
				// Uses the trigger's own transform as the resting pose, so the ball sits exactly
				// in the hole before it is locked.
				ballInstance.transform.SetPositionAndRotation(triggerEvent.transform.position, triggerEvent.transform.rotation);
				ballPuzzle.ServerSetBallLocked(true);
                networkObject.SendRPC(RPC_CLIENT_LOCKED_IN, RPCRecievers.All);

				if (keyHolders != null) {
					foreach (AlienTransporterBallPuzzleKeyHolder keyHolder in keyHolders) {
						if (keyHolder) {
							keyHolder.ServerSpawnKey();
						}
					}
				}
			}
        }
    }

	private void ClientLockedIn(HawkNetReader reader, HawkRPCInfo info) {
		// The lock-in sound plays at the ball's position and is skipped when there is no ball or
		// event path; the completion sound below plays at this component whether or not the ball
		// exists.
		if (!string.IsNullOrEmpty(lockedInOneshot) && ballPuzzle) {
			HawkNetworkBehaviour ball = ballPuzzle.GetBallInstance();
			if (ball) {
				FMODUnity.RuntimeManager.PlayOneShot(lockedInOneshot, ball.transform.position);
			}
		}

		if (!string.IsNullOrEmpty(completed)) {
			FMODUnity.RuntimeManager.PlayOneShot(completed, transform.position);
		}
	}
}
