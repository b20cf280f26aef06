/*
 * Plays animator states as players enter and exit an interaction. For the local player, it
 * disables interactor input until the entered state finishes and then requests that player's exit.
 * One coroutine per controller is kept in a dictionary so that re-entry or exit can stop it. If
 * the player exits while the coroutine runs, the exit handler stops it and re-enables input
 * itself, because a stopped coroutine never reaches its own re-enable step.
 */
using System.Collections;
using System.Collections.Generic;
using HawkNetworking;
using UnityEngine;

public class SpaceGymWobblySwapAnimator : HawkNetworkSubBehaviour
{
	[SerializeField]
	private ActionEnterExitInteract actionInteract;

	[SerializeField]
	private Animator animator;

	[SerializeField]
	private string enteredAnimatorStateName;

	[SerializeField]
	private string exitedAnimatorStateName;

	/// <summary>
	/// Created on first entry; holds each controller's running wait coroutine.
	/// </summary>
	private Dictionary<PlayerController, Coroutine> waitingTillAnimationFinishedDic;

	public override void NetworkStart(HawkNetworkObject networkObject)
	{
		base.NetworkStart(networkObject);

		actionInteract.onPlayerEntered += OnPlayerEntered;
		actionInteract.onPlayerExited += OnPlayerExited;
	}

	private void OnPlayerEntered(PlayerController controller)
	{
		waitingTillAnimationFinishedDic ??= new Dictionary<PlayerController, Coroutine>();

		// Re-entering before the previous wait ended cancels that wait before a new one may start.
		if (waitingTillAnimationFinishedDic != null && waitingTillAnimationFinishedDic.TryGetValue(controller, out Coroutine coroutine))
		{
			StopCoroutine(coroutine);
			waitingTillAnimationFinishedDic.Remove(controller);
		}

		if (animator && !string.IsNullOrEmpty(enteredAnimatorStateName))
		{
			animator.Play(enteredAnimatorStateName);

			// Only the local instance starts the wait and later sends the exit request.
			if (controller && controller.IsLocal())
			{
				waitingTillAnimationFinishedDic[controller] = StartCoroutine(EvacuateAfterAnimationFinished(controller));
			}
		}
	}

	private IEnumerator EvacuateAfterAnimationFinished(PlayerController controller)
	{
		PlayerControllerInteractor interactor = controller.GetPlayerControllerInteractor();
		if (interactor)
		{
			interactor.SetInteratorInputEnabled(this, false);
		}

		if (animator && !string.IsNullOrEmpty(enteredAnimatorStateName))
		{
			int hash = Animator.StringToHash(enteredAnimatorStateName);
			AnimatorStateInfo currentAnimState;
			// Yields first so Play has a frame to take effect. It then polls layer 0 until
			// normalizedTime reaches 1 (one full pass) or another state becomes current. Either
			// way, the exit is requested afterwards.
			do
			{
				yield return null;
				currentAnimState = animator.GetCurrentAnimatorStateInfo(0);
				if (currentAnimState.shortNameHash != hash)
				{
					break;
				}
				currentAnimState = animator.GetCurrentAnimatorStateInfo(0);
			}
			while (!(currentAnimState.normalizedTime >= 1f));
			if (actionInteract && controller)
			{
				actionInteract.RequestExit(controller);
			}
		}

		// Input is also restored when no wait ran because the animator or state name was missing.
		if (interactor)
		{
			interactor.SetInteratorInputEnabled(this, true);
		}
	}

	private void OnPlayerExited(PlayerController controller)
	{
		if (animator && !string.IsNullOrEmpty(exitedAnimatorStateName))
		{
			animator.Play(exitedAnimatorStateName);
		}
		if (waitingTillAnimationFinishedDic != null && waitingTillAnimationFinishedDic.TryGetValue(controller, out Coroutine coroutine))
		{
			StopCoroutine(coroutine);
			// The controller may already be destroyed, so its interactor is fetched only if it
			// still exists.
			PlayerControllerInteractor interactor = controller ? controller.GetPlayerControllerInteractor() : null;
			if (interactor)
			{
				interactor.SetInteratorInputEnabled(this, true);
			}
			waitingTillAnimationFinishedDic.Remove(controller);
		}
	}
}
