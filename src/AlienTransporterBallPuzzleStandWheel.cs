/*
 * Turns a rigidbody wheel a quarter turn each time its stand button is pressed. A press is ignored
 * while a turn is still running or while the puzzle ball sits within ballDetectRadius. The
 * rotation coroutine tells receivers to play the rotate sound, then slerps the rigidbody toward
 * the target on each physics step over rotateSeconds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using HawkNetworking;

public class AlienTransporterBallPuzzleStandWheel : HawkNetworkSubBehaviour {
	private byte RPC_CLIENT_ROTATE;

	[SerializeField]
	private StandButton standButton;
	[SerializeField]
	private float rotateSeconds = 0.5f;
	[SerializeField]
	[FMODUnity.EventRef]
    private string rotateOneshot;
	[SerializeField]
	private float ballDetectRadius = 1.0f;
	[SerializeField]
	AlienTransporterBallPuzzle puzzle;

    private Coroutine rotateCoroutine;
    /// <summary>
    /// Static, so one 20-slot buffer is shared by every wheel; OverlapSphereNonAlloc drops any hits
    /// beyond 20 colliders.
    /// </summary>
    private static Collider[] ColliderCache;

	public override void RegisterRPCs(HawkNetworkObject networkObject) {
		base.RegisterRPCs(networkObject);
		RPC_CLIENT_ROTATE = networkObject.RegisterRPC(ClientRotate);
	}

	public override void NetworkStart(HawkNetworkObject networkObject) {
		base.NetworkStart(networkObject);
		standButton.onButtonPressed.AddListener(OnButtonPressed);
	}

	private void OnButtonPressed() {
		// A non-null rotateCoroutine means a turn is running, so presses made during a turn are
		// dropped rather than queued.
		if (rotateCoroutine == null) {
            if (ColliderCache == null) {
				ColliderCache = new Collider[20];
			}

            if (puzzle) {
				HawkNetworkBehaviour ball = puzzle.GetBallInstance();
                if (ball) {
					int layerMask = LayerMask.GetMask("DynamicObject");
					// Only non-trigger colliders on the DynamicObject layer within
					// ballDetectRadius of the wheel's centre count, and any one belonging to the
					// ball instance cancels the press.
					int numCollisions = Physics.OverlapSphereNonAlloc(transform.position, ballDetectRadius, ColliderCache, layerMask, QueryTriggerInteraction.Ignore);
					for (int i = 0; i < numCollisions; ++i) {
                        if (ColliderCache[i].GetComponentInParent<HawkNetworkBehaviour>() == ball) {
							return;
						}
					}
				}
			}

			rotateCoroutine = StartCoroutine(ServerRotate());
        }
	}

	private IEnumerator ServerRotate() {
        Rigidbody rigidbody = GetComponent<Rigidbody>();
        if (!rigidbody) {
			yield break;
		}

        networkObject.SendRPC(RPC_CLIENT_ROTATE);

		Quaternion currentRot = rigidbody.rotation;
		// The target is fixed from the starting rotation, so each press adds 90 degrees to
		// wherever the wheel was when the turn began.
		Quaternion targetRot = currentRot * Quaternion.AngleAxis(90.0f, transform.up);

		float t = 0;

		float startTime = Time.time;

		WaitForFixedUpdate waitForFixedUpdate = new WaitForFixedUpdate();
		// t is the elapsed fixed time divided by rotateSeconds, so with 0.5 seconds and a 0.02
		// step t grows by 0.04 per step. Slerp clamps t to 1, so the final pass, taken once t
		// first exceeds 1, still lands exactly on the target before the loop exits.
		while (t <= 1) {
			yield return waitForFixedUpdate;
			t = (Time.fixedTime - startTime) / rotateSeconds;
			Quaternion lerp = Quaternion.Slerp(currentRot, targetRot, t);
            rigidbody.MoveRotation(lerp);
		}

		rotateCoroutine = null;
	}

	private void ClientRotate(HawkNetReader reader, HawkRPCInfo info) {
		if (!string.IsNullOrEmpty(rotateOneshot)) {
			FMODUnity.RuntimeManager.PlayOneShot(rotateOneshot, transform.position);
		}
	}

	private void OnDrawGizmosSelected() {
		// Shows the ball-detection radius in the editor while the wheel is selected.
		Gizmos.color = Color.red;
		Gizmos.DrawWireSphere(transform.position, ballDetectRadius);
    }
}
