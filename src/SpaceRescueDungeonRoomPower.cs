/*
 * Runs a networked power seat with a lever minigame. When the local player enters the seat, a
 * minigame UI is loaded through Addressables and tracked per controller. The UI reports back
 * through ClientCompleted, ClientFailed and ClientSetPulled, each of which sends the player's
 * network ID to the server. The server checks that the sender owns that controller and that the
 * controller is seated, ejects the player and broadcasts the outcome. Success marks the room
 * powered and raises onPoweredOn; failure knocks the player out, pushes them along forceVector and
 * resets the lever animations.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using HawkNetworking;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement;

public class SpaceRescueDungeonRoomPower : HawkNetworkSubBehaviour
{
	[SerializeField]
	private ActionEnterExitInteract actionEnterExitInteract;

	[SerializeField]
	private AssetReference powerUIPrefab;

	[SerializeField]
	private float minigameTimerSeconds = 5f;

	[SerializeField]
	private float forceWhenFailure = 10f;

	[SerializeField]
	private Animation animation;

	[SerializeField]
	private AnimationClip failedClip;

	[SerializeField]
	private AnimationClip successClip;

	[SerializeField]
	private Animation[] leverAnimations;

	[SerializeField]
	private AnimationClip leverPulledClip;

	[SerializeField]
	private AnimationClip leverFailedClip;

	[SerializeField]
	private Transform forceVector;

	public Action<SpaceRescueDungeonRoomPower> onPoweredOn;

	/// <summary>
	/// These RPC ids are filled in by RegisterRPCs, so they must be registered before any of the
	/// send methods run.
	/// </summary>
	private byte RPC_SERVER_SUCCESS;

	private byte RPC_SERVER_FAILED;

	private byte RPC_CLIENT_SUCCESS;

	private byte RPC_CLIENT_FAILED;

	private byte RPC_CLIENT_LEVER_PACKET;

	private byte RPC_SERVER_LEVER_PACKET;

	/// <summary>
	/// Keyed by local controller. A null value means the UI is still loading, which lets the load
	/// callback tell whether the player left before it finished.
	/// </summary>
	private Dictionary<PlayerController, UISpaceRescueDungeonRoomPower> powerUIInstances;

	private bool bPoweredOn;

	/// <summary>
	/// Lever count from the last lever packet, so ClientLeverPacket animates only the levers whose
	/// state changed.
	/// </summary>
	private byte previousPulledCount;

	public override void RegisterRPCs(HawkNetworkObject networkObject)
	{
		base.RegisterRPCs(networkObject);
		RPC_SERVER_SUCCESS = networkObject.RegisterRPC(ServerSuccess);
		RPC_SERVER_FAILED = networkObject.RegisterRPC(ServerFailed);
		RPC_SERVER_LEVER_PACKET = networkObject.RegisterRPC(ServerLeverPacket);
		// Client handlers accept calls only from the server. The server handlers check the sender
		// themselves by comparing it with the controller's owner.
		RPC_CLIENT_SUCCESS = networkObject.RegisterRPC(ClientSuccess, RPCValidateMask.Server);
		RPC_CLIENT_FAILED = networkObject.RegisterRPC(ClientFailed, RPCValidateMask.Server);
		RPC_CLIENT_LEVER_PACKET = networkObject.RegisterRPC(ClientLeverPacket, RPCValidateMask.Server);
	}

	public override void NetworkStart(HawkNetworkObject networkObject)
	{
		base.NetworkStart(networkObject);
		actionEnterExitInteract.onPlayerEntered += OnPlayerEntered;
		actionEnterExitInteract.onPlayerExited += OnPlayerExited;
		// Refuses interaction while the machine animation plays or once the room is powered.
		actionEnterExitInteract.isAllowedToInteract.AddCallback(IsAllowedToInteract);
	}

	/// <summary>
	/// Hides and releases every UI instance that finished loading; entries still loading are null
	/// and are skipped.
	/// </summary>
	private void OnDestroy()
	{
		if (powerUIInstances != null)
		{
			foreach (KeyValuePair<PlayerController, UISpaceRescueDungeonRoomPower> powerUIInstance in powerUIInstances)
			{
				if (powerUIInstance.Value)
				{
					powerUIInstance.Value.Hide();
					Addressables.ReleaseInstance(powerUIInstance.Value.gameObject);
				}
			}
		}
		powerUIInstances = null;
	}

	private void OnPlayerEntered(PlayerController controller)
	{
		// Only a local player gets the UI, but the seat is locked below for any controller that
		// enters.
		if (controller && controller.IsLocal() && powerUIPrefab != null && powerUIPrefab.RuntimeKeyIsValid())
		{
			if (powerUIInstances == null)
			{
				powerUIInstances = new Dictionary<PlayerController, UISpaceRescueDungeonRoomPower>();
			}
			if (!powerUIInstances.ContainsKey(controller))
			{
				// Reserving the key with null before the asynchronous load stops a repeated entry
				// from starting a second load.
				powerUIInstances[controller] = null;
				PlayerControllerUI playerControllerUI = controller.GetPlayerControllerUI();
				if (playerControllerUI)
				{
					playerControllerUI.CreateUIOnGameplayCanvas(powerUIPrefab, delegate(UIElement x)
					{
						if (x)
						{
							UISpaceRescueDungeonRoomPower component = x.GetComponent<UISpaceRescueDungeonRoomPower>();
							if (component)
							{
								// If the player exited before the load finished, the key was
								// removed, so the new instance is released instead of shown.
								if (powerUIInstances.ContainsKey(controller))
								{
									component.ShowPower(minigameTimerSeconds, this);
									powerUIInstances[controller] = component;
								}
								else
								{
									Addressables.ReleaseInstance(x.gameObject);
								}
							}
							else
							{
								Addressables.ReleaseInstance(x.gameObject);
							}
						}
					});
				}
			}
		}
		// OnPlayerExited unlocks the seat again.
		actionEnterExitInteract.SetLocked(true);
	}

	internal void ClientFailed(PlayerController playerController)
	{
		if (!(networkObject == null) && playerController)
		{
			networkObject.SendRPC(RPC_SERVER_FAILED, RPCRecievers.Server, playerController.networkObject.GetNetworkID());
		}
	}

	internal void ClientCompleted(PlayerController playerController)
	{
		if (!(networkObject == null) && playerController)
		{
			networkObject.SendRPC(RPC_SERVER_SUCCESS, RPCRecievers.Server, playerController.networkObject.GetNetworkID());
		}
	}

	private void OnPlayerExited(PlayerController controller)
	{
		if (controller && controller.IsLocal())
		{
			if (powerUIInstances == null)
			{
				powerUIInstances = new Dictionary<PlayerController, UISpaceRescueDungeonRoomPower>();
			}
			if (powerUIInstances.TryGetValue(controller, out var value) && value)
			{
				value.Hide();
				Addressables.ReleaseInstance(value.gameObject);
			}
			// The key is removed even when its value is still null, so a pending load callback
			// will release its instance.
			powerUIInstances.Remove(controller);
		}
		actionEnterExitInteract.SetLocked(false);
	}

	internal void ClientSetPulled(byte count, PlayerController controller)
	{
		if (!(networkObject == null) && controller)
		{
			networkObject.SendRPC(RPC_SERVER_LEVER_PACKET, RPCRecievers.Server, controller.networkObject.GetNetworkID(), count);
		}
	}

	private void ClientSuccess(HawkNetReader reader, HawkRPCInfo info)
	{
		// Marks the room powered, plays the success clip if one is set, then raises onPoweredOn.
		bPoweredOn = true;
		if (animation && successClip)
		{
			animation.Play(successClip.name);
		}
		onPoweredOn?.Invoke(this);
	}

	private void ClientFailed(HawkNetReader reader, HawkRPCInfo info)
	{
		// The failed clip is skipped once the room is powered, so a late failure cannot play over
		// the success animation.
		if (!bPoweredOn && animation && failedClip)
		{
			animation.Play(failedClip.name);
		}
	}

	private void ServerFailed(HawkNetReader reader, HawkRPCInfo info)
	{
		if (!networkObject.IsServer())
		{
			return;
		}
		PlayerController playerControllerByNetworkID = UnitySingleton<GameInstance>.Instance.GetPlayerControllerByNetworkID(reader.ReadUInt32());
		// Rejects an unknown ID or a controller that the sender does not own, so a client can only
		// report its own result.
		if (!playerControllerByNetworkID || playerControllerByNetworkID.networkObject.GetOwner() != info.sender)
		{
			return;
		}
		if (actionEnterExitInteract.GetVehicleInfo().IsPlayerInVehicle(playerControllerByNetworkID))
		{
			// The seat was locked on entry and must be unlocked for the exit, as on success.
			actionEnterExitInteract.SetLocked(locked: false);
			actionEnterExitInteract.RequestExit(playerControllerByNetworkID);
			PlayerCharacter playerCharacter = playerControllerByNetworkID.GetPlayerCharacter();
			if (playerCharacter)
			{
				// The knockout waits one fixed update after the exit request. It then ragdolls the
				// character and adds forceWhenFailure as a velocity change along
				// forceVector.forward, which is 10 by default.
				StartCoroutine(KnockOutPlayerWithDelay());
			}
			actionEnterExitInteract.EvacuateAll(bEvacuateInvalidPlayers: false);
			// A count of 0 makes each client play the failed clip on every lever it had shown as
			// pulled.
			networkObject.SendRPC(RPC_CLIENT_LEVER_PACKET, allowSelfReceive: true, RPCRecievers.Others, (byte)0);
			networkObject.SendRPC(RPC_CLIENT_FAILED, RPCRecievers.All);
			IEnumerator KnockOutPlayerWithDelay()
			{
				yield return new WaitForFixedUpdate();
				if (playerCharacter)
				{
					RagdollController ragdollController = playerCharacter.GetRagdollController();
					if (ragdollController)
					{
						ragdollController.Knockout();
					}
					PlayerCharacterMovement playerCharacterMovement = playerCharacter.GetPlayerCharacterMovement();
					if (playerCharacterMovement && forceVector)
					{
						playerCharacterMovement.AddForceToBody(forceVector.forward * forceWhenFailure, ForceMode.VelocityChange);
					}
				}
			}
		}
	}

	private void ServerSuccess(HawkNetReader reader, HawkRPCInfo info)
	{
		if (!networkObject.IsServer())
		{
			return;
		}
		PlayerController playerControllerByNetworkID = UnitySingleton<GameInstance>.Instance.GetPlayerControllerByNetworkID(reader.ReadUInt32());
		if (!playerControllerByNetworkID || playerControllerByNetworkID.networkObject.GetOwner() != info.sender)
		{
			return;
		}
		if (actionEnterExitInteract.GetVehicleInfo().IsPlayerInVehicle(playerControllerByNetworkID))
		{
			// Unlocks so the exit and evacuation can go through, then relocks so the powered seat
			// stays shut.
			actionEnterExitInteract.SetLocked(locked: false);
			actionEnterExitInteract.RequestExit(playerControllerByNetworkID);
			actionEnterExitInteract.EvacuateAll(bEvacuateInvalidPlayers: false);
			actionEnterExitInteract.SetLocked(locked: true);
			networkObject.SendRPC(RPC_CLIENT_SUCCESS, allowSelfReceive: true, RPCRecievers.Others);
		}
	}

	private void ClientLeverPacket(HawkNetReader reader, HawkRPCInfo info)
	{
		byte b = reader.ReadByte();
		// For example, with 4 levers, going from 1 pulled to 3 plays the pulled clip on levers 1
		// and 2 and leaves levers 0 and 3 alone. Going from 2 to 0 plays the failed clip on levers
		// 0 and 1.
		for (int i = 0; i < leverAnimations.Length; i++)
		{
			if (b > i)
			{
				if (previousPulledCount <= i)
				{
					leverAnimations[i].Play(leverPulledClip.name);
				}
			}
			else if (previousPulledCount > i)
			{
				leverAnimations[i].Play(leverFailedClip.name);
			}
		}
		previousPulledCount = b;
	}

	private void ServerLeverPacket(HawkNetReader reader, HawkRPCInfo info)
	{
		if (!networkObject.IsServer())
		{
			return;
		}
		PlayerController playerControllerByNetworkID = UnitySingleton<GameInstance>.Instance.GetPlayerControllerByNetworkID(reader.ReadUInt32());
		if (!playerControllerByNetworkID || playerControllerByNetworkID.networkObject.GetOwner() != info.sender)
		{
			return;
		}
		// The count is read after the ID, in the same order ClientSetPulled writes them. It is
		// relayed only while the sender is seated.
		byte pulled = reader.ReadByte();
		if (actionEnterExitInteract.GetVehicleInfo().IsPlayerInVehicle(playerControllerByNetworkID))
		{
			networkObject.SendRPC(RPC_CLIENT_LEVER_PACKET, allowSelfReceive: true, RPCRecievers.Others, pulled);
		}
	}

	internal bool IsPoweredOn()
	{
		return bPoweredOn;
	}

	private bool IsAllowedToInteract(PlayerController controller)
	{
		if (animation && animation.isPlaying)
		{
			return false;
		}
		return !bPoweredOn;
	}
}
