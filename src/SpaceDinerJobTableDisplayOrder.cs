/*
 * Drives a diner table's order display and patience timer for local players. Trigger enter and
 * exit events are counted per PlayerController. Those events and NPC updates from the sibling
 * SpaceDinerJobTable decide which controllers see the NPC orders and which see the order prompt,
 * but only after a job mission is assigned. The server starts or stops the timer with one RPC sent
 * to all receivers. Each receiver runs its own countdown coroutine, which raises onBadMood once
 * the remaining fraction drops below 20% and onRanOutOfTime when the countdown ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using HawkNetworking;
using UnityEngine;

public class SpaceDinerJobTableDisplayOrder : HawkNetworkSubBehaviour
{
	/// <summary>
	/// Fraction of the starting time below which the bad-mood step fires; with 30 seconds to start,
	/// that is under 6 seconds left.
	/// </summary>
	private const float BadMoodPercent = 0.2f;

	private byte RPC_CLIENT_SET_TIME;

	[SerializeField]
	private SpaceDinerJobOrderPrompt orderPrompt;

	[SerializeField]
	private WobblyPlayerCharacterTrigger showOrderTrigger;

	private SpaceDinerJobMission jobMission;

	private SpaceDinerJobTable jobTable;

	/// <summary>
	/// Counts trigger enters per controller that have no matching exit yet, so the display updates
	/// only on a controller's first enter and its last exit.
	/// </summary>
	private Dictionary<PlayerController, int> showOrderControllerRef;

	private Coroutine timeLeftCoroutine;

	internal event Action<SpaceDinerJobTable> onRanOutOfTime;

	internal event Action<SpaceDinerJobTable> onBadMood;

	public override void RegisterRPCs(HawkNetworkObject networkObject)
	{
		base.RegisterRPCs(networkObject);
		// Only the server may send this RPC; its payload is a bool saying whether to run the
		// timer, followed by the seconds left when it is true.
		RPC_CLIENT_SET_TIME = networkObject.RegisterRPC(ClinetSetTime, RPCValidateMask.Server);
	}

	public override void NetworkStart(HawkNetworkObject networkObject)
	{
		base.NetworkStart(networkObject);
		showOrderTrigger.onLocalPlayerEnter += new WobblyPlayerCharacterTriggerBase.WobblyPlayerCharacterTriggerCallback(OnLocalPlayerEnter);
		showOrderTrigger.onLocalPlayerExit += new WobblyPlayerCharacterTriggerBase.WobblyPlayerCharacterTriggerCallback(OnLocalPlayerExit);
		jobTable = GetComponent<SpaceDinerJobTable>();
		jobTable.onNPCsUpdated += OnNPCsUpdated;
	}

	private void OnNPCsUpdated(SpaceDinerJobTable table)
	{
		UpdateOrderDisplay();
	}

	private void OnLocalPlayerEnter(PlayerCharacter playerCharacter)
	{
		if (showOrderControllerRef == null)
		{
			showOrderControllerRef = new Dictionary<PlayerController, int>();
		}
		PlayerController playerController = playerCharacter.GetPlayerController();
		if (playerController)
		{
			if (showOrderControllerRef.ContainsKey(playerController))
			{
				showOrderControllerRef[playerController]++;
				return;
			}
			showOrderControllerRef[playerController] = 1;
			OnLocalPlayerControllerEntered(playerController);
		}
	}

	private void OnLocalPlayerExit(PlayerCharacter playerCharacter)
	{
		if (showOrderControllerRef == null)
		{
			showOrderControllerRef = new Dictionary<PlayerController, int>();
		}
		PlayerController playerController = playerCharacter.GetPlayerController();
		// An exit for a controller with no recorded enter is ignored, and the entry is removed
		// once its count reaches zero.
		if (playerController && showOrderControllerRef.ContainsKey(playerController))
		{
			if (--showOrderControllerRef[playerController] <= 0)
			{
				showOrderControllerRef.Remove(playerController);
				OnLocalPlayerControllerExited(playerController);
			}
		}
	}

	private void OnLocalPlayerControllerEntered(PlayerController playerController)
	{
		UpdateOrderDisplay();
	}

	private void OnLocalPlayerControllerExited(PlayerController playerController)
	{
		UpdateOrderDisplay();
	}

	private void UpdateOrderDisplay()
	{
		// Nothing is shown until AssignJobMission supplies a mission, and only local controllers
		// on that job are refreshed.
		if (jobMission)
		{
			foreach (PlayerController controller in jobMission.GetLocalControllersOnJob())
			{
				UpdateOrderDisplay(controller);
			}
		}
	}

	private void UpdateOrderDisplay(PlayerController controller)
	{
		// While orders are outstanding, a player inside the trigger sees the NPC orders and no
		// prompt, and a player outside sees the prompt. With no customers or all orders done, only
		// the prompt is hidden.
		if (jobTable.HasCustomers() && !jobTable.HasCompletedAllOrders())
		{
			if (showOrderTrigger.ContainsLocalPlayer(controller.GetPlayerCharacter()))
			{
				jobTable.ShowNPCOrders(controller);
				orderPrompt.Hide(controller);
			}
			else
			{
				jobTable.HideNPCOrders(controller);
				orderPrompt.Show(controller);
			}
		}
		else
		{
			orderPrompt.Hide(controller);
		}
	}

	private IEnumerator UpdateTimeLeft(float timeLeft)
	{
		float initalTime = timeLeft;
		bool bBadMood = false;
		// Counts down once per frame; with 10 seconds to start, a frame at 9 seconds gives
		// percent01 0.1, which is below 0.2 and fires the bad-mood step.
		while (timeLeft >= 0f)
		{
			yield return null;
			timeLeft -= Time.deltaTime;
			float percent01 = Mathf.Clamp01(timeLeft / initalTime);
			orderPrompt.SetTimer01(percent01);
			// bBadMood keeps the unhappy call and its event to one firing per countdown.
			if (!bBadMood && percent01 < BadMoodPercent)
			{
				bBadMood = true;
				if (jobTable)
				{
					jobTable.ServerUnhappy();
				}
				this.onBadMood?.Invoke(jobTable);
			}
		}
		// Cleared before the events are raised, so a timer started from one of their handlers
		// keeps its reference.
		timeLeftCoroutine = null;
		this.onRanOutOfTime?.Invoke(jobTable);
		if (jobTable)
		{
			jobTable.ServerRanOutOfTime();
		}
	}

	public void ServerDisableTimer()
	{
		if (!(networkObject == null) && networkObject.IsServer())
		{
			// Sends false with no time, which makes every receiver stop its countdown without
			// starting another.
			networkObject.SendRPC(RPC_CLIENT_SET_TIME, RPCRecievers.All, false);
		}
	}

	public void ServerSetTimeLeft(float timeLeft)
	{
		if (!(networkObject == null) && networkObject.IsServer())
		{
			networkObject.SendRPC(RPC_CLIENT_SET_TIME, RPCRecievers.All, true, timeLeft);
		}
	}

	private void ClinetSetTime(HawkNetReader reader, HawkRPCInfo info)
	{
		// Any running countdown is stopped first, so a new time replaces the old one instead of
		// running alongside it.
		if (timeLeftCoroutine != null)
		{
			StopCoroutine(timeLeftCoroutine);
		}
		if (reader.ReadBoolean())
		{
			float timeLeft = reader.ReadSingle();
			// A zero or negative time only stops the timer.
			if (timeLeft > 0f)
			{
				timeLeftCoroutine = StartCoroutine(UpdateTimeLeft(timeLeft));
			}
		}
	}

	internal void AssignJobMission(SpaceDinerJobMission jobMission)
	{
		this.jobMission = jobMission;
		// The prompt object is active only while a mission is assigned, and either way every
		// prompt starts hidden.
		if (jobMission)
		{
			orderPrompt.gameObject.SetActive(true);
			orderPrompt.HideAll();
		}
		else
		{
			orderPrompt.gameObject.SetActive(false);
			orderPrompt.HideAll();
		}
	}

	internal void JobMissionLocalPlayerStarted(PlayerController controller)
	{
		UpdateOrderDisplay(controller);
	}

	internal void JobMissionLocalPlayerFinished(PlayerController controller)
	{
		// Leaving the job hides both the NPC orders and the prompt, wherever the player stands.
		jobTable.HideNPCOrders(controller);
		orderPrompt.Hide(controller);
	}
}
