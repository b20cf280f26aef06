/*
 * Keeps the puzzle ball tied to a chain of slide nodes and, on the server, slides it back to its
 * latest node whenever it is let go. Subscriptions to the puzzle's spawn and grab events are made
 * only on the server. A spawned ball is reset to the start node and given a trigger, so reaching
 * another node claims that node as current. Releasing the ball makes it kinematic and starts a
 * fixed-step slide to the current node, which then raises onFinishedSlidingToPlace and tells
 * clients to play the lock-in sound; grabbing again cancels the slide.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using HawkNetworking;

public class AlienTransporterBallPuzzleSlideToPreviousNode : HawkNetworkSubBehaviour {
	private byte RPC_CLIENT_BALL_LOCKED_IN;

	[SerializeField]
	private AlienTransporterBallPuzzle ballPuzzle;
	[SerializeField]
	private AlienTransporterBallPuzzleSlideNode startNode;
	[SerializeField]
	private AlienTransporterBallPuzzleSlideNode completeNode;
	[SerializeField]
	private float slideSpeed = 10.0f;
	[SerializeField]
	[FMODUnity.EventRef]
	private string lockedInOneshot = "event:/Objects_Space/AlienTestsMission/Objects_Space_AlienTests_OrbPuzzle_Orb_LockIn";

    public event Action<AlienTransporterBallPuzzle> onFinishedSlidingToPlace;

    private AlienTransporterBallPuzzleSlideNode currentNode;
    private Coroutine slideCoroutine;

	public override void RegisterRPCs(HawkNetworkObject networkObject) {
		base.RegisterRPCs(networkObject);
		RPC_CLIENT_BALL_LOCKED_IN = networkObject.RegisterRPC(ClientBallLockedIn);
	}

	public override void NetworkStart(HawkNetworkObject networkObject) {
		base.NetworkStart(networkObject);
		if (networkObject.IsServer()) {
            currentNode = startNode;

            ballPuzzle.onStartedGrabbingBall += OnStartedGrabbingBall;
            ballPuzzle.onStoppedGrabbingBall += OnStoppedGrabbingBall;
            ballPuzzle.onBallSpawned += OnBallSpawned;
		}
	}

	private void OnBallSpawned(AlienTransporterBallPuzzle puzzle) {
		if (currentNode) {
			currentNode.RemoveFromSpace(this);
		}

		currentNode = startNode;
		// The forced claim takes the start node even if something holds it, which resets progress
		// each time a ball spawns.
		currentNode.CanOccupySpace(this, true);

		Renderer ballRenderer = puzzle.GetBallRenderer();
		if (ballRenderer) {
			// The trigger sphere and event component are added to the ball's renderer object at
			// runtime, so its entry into node triggers reaches OnBallTriggerEnter.
			SphereCollider collider = ballRenderer.gameObject.AddComponent<SphereCollider>();
			collider.isTrigger = true;
			ColliderTriggerEvent ballTriggerEvent = ballRenderer.gameObject.AddComponent<ColliderTriggerEvent>();
			ballTriggerEvent.onTriggerEnter = new ColliderTriggerUnityEvent();
			ballTriggerEvent.onTriggerEnter.AddListener(OnBallTriggerEnter);
		}
	}

    private void OnBallTriggerEnter(ColliderTriggerEvent triggerEvent, Collider collider) {
		// Moves only to a node that accepts this component; a node held by anything else, or the
		// current node itself, refuses the claim and currentNode stays put.
		AlienTransporterBallPuzzleSlideNode node = collider.GetComponentInParent<AlienTransporterBallPuzzleSlideNode>();
		if (node && node.CanOccupySpace(this)) {
            if (currentNode) {
                currentNode.RemoveFromSpace(this);
		    }

            currentNode = node;
		}
	}

	private void OnStartedGrabbingBall(AlienTransporterBallPuzzle puzzle) {
		// Cancels any slide in progress and hands the ball back to physics so it can be carried
		// freely.
		if (slideCoroutine != null) {
			StopCoroutine(slideCoroutine);
            slideCoroutine = null;
		}

		Rigidbody rigidbody = puzzle.GetBallInstance().GetComponent<Rigidbody>();
		if (rigidbody) {
			rigidbody.isKinematic = false;
		}
	}

	private void OnStoppedGrabbingBall(AlienTransporterBallPuzzle puzzle) {
		// An existing slide is stopped before a new one starts, so only one coroutine moves the
		// ball.
		if (slideCoroutine != null) {
			StopCoroutine(slideCoroutine);
        }

        Rigidbody rigidbody = puzzle.GetBallInstance().GetComponent<Rigidbody>();
		if (rigidbody) {
			rigidbody.isKinematic = true;
            slideCoroutine = StartCoroutine(SlideBackToCurrentNode(rigidbody));
        }
    }

	/// <summary>
	/// Each physics step moves the kinematic ball toward currentNode by at most slideSpeed times
	/// the fixed step, and currentNode is read afresh each step. For example, slideSpeed 10 and a
	/// fixedDeltaTime of 0.02 give 0.2 units per step, so a ball 1 unit away arrives in five steps.
	/// </summary>
	private IEnumerator SlideBackToCurrentNode(Rigidbody ballRigidbody) {
		WaitForFixedUpdate waitForFixedUpdate = new WaitForFixedUpdate();

		while (true) {
			yield return waitForFixedUpdate;
			// Ends if the ball is destroyed or no node remains, clearing slideCoroutine so
			// IsSnappingBackToPlace turns false.
			if (ballRigidbody == null || !currentNode) {
				slideCoroutine = null;
				yield break;
			}

			Vector3 nodeDelta = currentNode.transform.position - ballRigidbody.position;
			float nodeDistance = nodeDelta.magnitude;
			// Within 1 mm the ball counts as arrived. Clearing slideCoroutine makes
			// IsSnappingBackToPlace false, and the lock-in RPC is sent unreliably, so a client may
			// miss the sound.
			if (nodeDistance < 0.001f) {
				if (ballPuzzle) {
					onFinishedSlidingToPlace?.Invoke(ballPuzzle);
				}

                if (slideCoroutine != null) {
					StopCoroutine(slideCoroutine);
					slideCoroutine = null;
				}

                networkObject.SendRPCUnreliable(RPC_CLIENT_BALL_LOCKED_IN);
                yield break;
			}

			float slideDelta = slideSpeed * Time.fixedDeltaTime;
			Vector3 targetPosition = ballRigidbody.position;
			// A remaining distance shorter than one step is covered exactly, so the ball lands on
			// the node instead of overshooting, and the next step measures zero and finishes.
			if (nodeDistance < slideDelta) {
				targetPosition += nodeDelta;
			} else {
				targetPosition += (nodeDelta.normalized) * slideDelta;
			}

			ballRigidbody.MovePosition(targetPosition);
		}
	}

	private void ClientBallLockedIn(HawkNetReader reader, HawkRPCInfo info) {
		if (ballPuzzle && ballPuzzle.GetBallInstance() && !string.IsNullOrEmpty(lockedInOneshot)) {
			FMODUnity.RuntimeManager.PlayOneShot(lockedInOneshot, ballPuzzle.GetBallInstance().transform.position);
		}
	}

    public bool IsSnappingBackToPlace() {
		return slideCoroutine != null;
	}

	public bool IsBallInCorrectSpot() {
		// True once the ball has claimed completeNode through its trigger, even before it has slid
		// fully onto that node.
		return currentNode == completeNode;
	}

    public AlienTransporterBallPuzzle GetBallPuzzle() {
        return ballPuzzle;
	}
}
