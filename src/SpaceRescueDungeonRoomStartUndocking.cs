/*
 * Seals the ship for departure on the server. It waits until every job player who has a character
 * is inside insideTrigger, then closes the dock door. Once the door reports closed, it runs the
 * completion callback and tells all clients to activate showWhenDocking.
 */
using System.Collections;
using System.Collections.Generic;
using HawkNetworking;
using UnityEngine;

public class SpaceRescueDungeonRoomStartUndocking : HawkNetworkSubBehaviour
{
	[SerializeField]
	private GameObject[] showWhenDocking;

	[SerializeField]
	private AutomaticDoor dockDoor;

	[SerializeField]
	private WobblyPlayerCharacterTrigger insideTrigger;

	private byte RPC_CLIENT_SET_IS_DOCKING;

	private Coroutine undockingCoroutine;

	public override void RegisterRPCs(HawkNetworkObject networkObject)
	{
		base.RegisterRPCs(networkObject);
		RPC_CLIENT_SET_IS_DOCKING = networkObject.RegisterRPC(ClientSetIsDocking, RPCValidateMask.Server);
	}

	public override void NetworkStart(HawkNetworkObject networkObject)
	{
		base.NetworkStart(networkObject);
	}

	internal void ServerStartUndockingSystem(SpaceRescueJobMission jobMission, System.Action onComplete)
	{
		// Only one undocking coroutine can run; the handle is never cleared, so later calls do
		// nothing.
		if (!(networkObject == null) && networkObject.IsServer() && undockingCoroutine == null)
		{
			undockingCoroutine = StartCoroutine(ServerStartUndockingSystem_Internal(jobMission, onComplete));
		}
	}

	private IEnumerator ServerStartUndockingSystem_Internal(SpaceRescueJobMission jobMission, System.Action onComplete)
	{
		yield return new WaitUntil(() => IsAllPlayersInShip(jobMission));
		if (dockDoor)
		{
			dockDoor.Set(b: false);
		}
		// A missing door lets the wait pass at once.
		yield return new WaitUntil(() => !dockDoor || dockDoor.IsClosed());
		onComplete?.Invoke();
		networkObject.SendRPC(RPC_CLIENT_SET_IS_DOCKING, allowSelfReceive: true, RPCRecievers.All, true);
	}

	private bool IsAllPlayersInShip(SpaceRescueJobMission jobMission)
	{
		if (jobMission)
		{
			List<PlayerController> controllersOnJob = jobMission.GetControllersOnJob();
			bool allInShip = true;
			foreach (PlayerController controller in controllersOnJob)
			{
				// Controllers without a character don't block departure, and an empty job list
				// counts as everyone aboard.
				if (controller.GetPlayerCharacter() && !insideTrigger.ContainsPlayer(controller.GetPlayerCharacter()))
				{
					allInShip = false;
					break;
				}
			}
			return allInShip;
		}
		return false;
	}

	internal bool IsPlayerInEscapeArea(PlayerController controller)
	{
		if (controller)
		{
			return controller.GetPlayerCharacter() && insideTrigger.ContainsPlayer(controller.GetPlayerCharacter());
		}
		return false;
	}

	private void ClientSetIsDocking(HawkNetReader reader, HawkRPCInfo info)
	{
		bool active = reader.ReadBoolean();
		if (showWhenDocking != null)
		{
			foreach (GameObject gameObject in showWhenDocking)
			{
				if (gameObject)
				{
					gameObject.SetActive(active);
				}
			}
		}
	}
}
