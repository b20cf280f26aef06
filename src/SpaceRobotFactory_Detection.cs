/*
 * Registers a set of detection NPCs, found through the serialized array or by parsed GUID strings,
 * and keeps their icon billboards hidden except from players whose gameplay camera is inside
 * cameraTrigger. On the server, when any registered NPC switches to aggressive mode, the newly
 * detected players go through a timed sequence. The NPC is disabled and the players get a failure
 * sting. A random dialog is then shown line by line through RPCs, or a fixed wait is used instead.
 * After that the players are respawned and the NPC is re-enabled with its spook meter reset.
 * detectedControllers is shared between the mode callback and that sequence, so a player already
 * being kicked out is not started again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using FMODUnity;
using Game;
using HawkNetworking;
using UnityEngine;

public class SpaceRobotFactory_Detection : HawkNetworkBehaviour
{
	protected override void Awake()
	{
		base.Awake();
		if (this.detectionNPCs != null)
		{
			// The list is created only when the serialized array exists, with its capacity sized
			// to that array. NPCs resolved by GUID below are appended to the same list.
			this.detectionIconsVisibilities = new List<PlayerVisibilityRenderer>(this.detectionNPCs.Length);
			foreach (PlayerNPCDetection playerNPCDetection in this.detectionNPCs)
			{
				this.OnNPCDetectionAssigned(playerNPCDetection);
			}
		}
		// GUID strings that fail to parse are skipped without error.
		if (UnitySingleton<GUIDComponentManager>.Instance && this.detectionNPCGuids != null)
		{
			foreach (string guidText in this.detectionNPCGuids)
			{
				Guid guid;
				if (Guid.TryParse(guidText, out guid))
				{
					// An object that already carries this GUID is registered at once. The two
					// callbacks below cover one that appears or disappears later.
					GUIDComponent firstGUIDComponent = UnitySingleton<GUIDComponentManager>.GetRawInstance().GetFirstGUIDComponent(guid);
					if (firstGUIDComponent)
					{
						this.OnNPCDetectionAssigned(firstGUIDComponent);
					}
					UnitySingleton<GUIDComponentManager>.GetRawInstance().AddAssignedCallback(guid, new Action<GUIDComponent>(this.OnNPCDetectionAssigned));
					UnitySingleton<GUIDComponentManager>.GetRawInstance().AddUnassignedCallback(guid, new Action<GUIDComponent>(this.OnNPCDetectionUnassigned));
				}
			}
		}
	}

	protected override void RegisterRPCs(HawkNetworkObject networkObject)
	{
		base.RegisterRPCs(networkObject);
		this.RPC_CLIENT_PLAY_DETECTION = networkObject.RegisterRPC(new HawkNetworkObject.RPCCallback(this.ClientPlayDetection), RPCValidateMask.Server);
		this.RPC_CLIENT_PLAY_KICKEDOUT_ONESHOT = networkObject.RegisterRPC(new HawkNetworkObject.RPCCallback(this.ClientPlayKickedoutOneshot), RPCValidateMask.Server);
	}

	protected override void NetworkStart(HawkNetworkObject networkObject)
	{
		base.NetworkStart(networkObject);
		// Cameras already inside the trigger at network start are handled here, so those players
		// see the icons without waiting for an enter event.
		foreach (GameplayCamera gameplayCamera in this.cameraTrigger.GetGameplayCameras())
		{
			this.OnCameraEntered(gameplayCamera);
		}
		this.cameraTrigger.onCameraEntered += new WobblyAudioCameraTrigger.WobblyWobblyAudioCameraTriggerCallback(this.OnCameraEntered);
		this.cameraTrigger.onCameraExited += new WobblyAudioCameraTrigger.WobblyWobblyAudioCameraTriggerCallback(this.OnCameraExited);
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		// Mirrors Awake so every callback added there is removed. The freshly built delegates
		// still match, because C# delegate equality compares target and method.
		if (UnitySingleton<GUIDComponentManager>.InstanceExists && this.detectionNPCGuids != null)
		{
			foreach (string guidText in this.detectionNPCGuids)
			{
				Guid guid;
				if (Guid.TryParse(guidText, out guid))
				{
					GUIDComponent firstGUIDComponent = UnitySingleton<GUIDComponentManager>.GetRawInstance().GetFirstGUIDComponent(guid);
					if (firstGUIDComponent)
					{
						this.OnNPCDetectionUnassigned(firstGUIDComponent);
					}
					UnitySingleton<GUIDComponentManager>.GetRawInstance().RemoveAssignedCallback(guid, new Action<GUIDComponent>(this.OnNPCDetectionAssigned));
					UnitySingleton<GUIDComponentManager>.GetRawInstance().RemoveUnassignedCallback(guid, new Action<GUIDComponent>(this.OnNPCDetectionUnassigned));
				}
			}
		}
	}

	private void OnNPCDetectionAssigned(GUIDComponent component)
	{
		PlayerNPCDetection componentInChildren = component.GetComponentInChildren<PlayerNPCDetection>();
		if (componentInChildren)
		{
			this.OnNPCDetectionAssigned(componentInChildren);
		}
	}

	private void OnNPCDetectionAssigned(PlayerNPCDetection detection)
	{
		// GetOrAddComponent returns the same renderer on assign and unassign, so Remove below
		// finds the instance that was added. HideAll starts the icon hidden for everyone;
		// OnCameraEntered then reveals it per player.
		PlayerVisibilityRenderer orAddComponent = detection.GetIconBillboard().gameObject.GetOrAddComponent<PlayerVisibilityRenderer>();
		orAddComponent.HideAll();
		this.detectionIconsVisibilities.Add(orAddComponent);
		detection.onServerDetectionModeChanged += this.OnServerNPCDetectionModeChanged;
	}

	private void OnNPCDetectionUnassigned(GUIDComponent component)
	{
		PlayerNPCDetection componentInChildren = component.GetComponentInChildren<PlayerNPCDetection>();
		if (componentInChildren)
		{
			this.OnNPCDetectionUnassigned(componentInChildren);
		}
	}

	private void OnNPCDetectionUnassigned(PlayerNPCDetection detection)
	{
		PlayerVisibilityRenderer orAddComponent = detection.GetIconBillboard().gameObject.GetOrAddComponent<PlayerVisibilityRenderer>();
		// The icon is hidden for everyone before it leaves the list, so no player keeps seeing an
		// icon that camera events no longer manage.
		orAddComponent.HideAll();
		this.detectionIconsVisibilities.Remove(orAddComponent);
		detection.onServerDetectionModeChanged -= this.OnServerNPCDetectionModeChanged;
	}

	private void OnCameraEntered(GameplayCamera gameplayCamera)
	{
		// Cameras with no player controller are ignored.
		PlayerController playerController = gameplayCamera.GetPlayerController();
		if (playerController)
		{
			foreach (PlayerVisibilityRenderer playerVisibilityRenderer in this.detectionIconsVisibilities)
			{
				playerVisibilityRenderer.Show(playerController);
			}
		}
	}

	private void OnCameraExited(GameplayCamera gameplayCamera)
	{
		PlayerController playerController = gameplayCamera.GetPlayerController();
		if (playerController)
		{
			foreach (PlayerVisibilityRenderer playerVisibilityRenderer in this.detectionIconsVisibilities)
			{
				playerVisibilityRenderer.Hide(playerController);
			}
		}
	}

	/// <summary>
	/// Only the switch to Aggressive starts a kick-out. The detected controllers are copied so
	/// entries can be removed while the source is iterated. Example: the NPC reports A and B, and A
	/// is already in detectedControllers, so the sequence runs for B only. If every detected player
	/// is already being handled, the list ends up empty, yet the sequence still disables the NPC
	/// and later resets it.
	/// </summary>
	private void OnServerNPCDetectionModeChanged(PlayerNPCDetection npc, PlayerNPCDetection.PlayerNPCDetectionIconMode mode, object reason)
	{
		if (mode != PlayerNPCDetection.PlayerNPCDetectionIconMode.Aggressive)
		{
			return;
		}
		List<PlayerController> list = new List<PlayerController>(npc.GetDetectedControllers());
		if (list.Count == 0)
		{
			return;
		}
		foreach (PlayerController playerController in npc.GetDetectedControllers())
		{
			if (this.detectedControllers.Contains(playerController))
			{
				list.RemoveSwapBack(playerController);
			}
		}
		base.StartCoroutine(this.ServerBankAlertedEnumerator(npc, list));
	}

	/// <summary>
	/// Timeline without a dialog: 0.1 s, sting, 3 s, respawn, 0.5 s, then about 3.6 s in all. With
	/// a three-line dialog: 0.1 + 3 × 2 + 2 + 0.5 = 8.6 s. The null checks on players and detection
	/// are needed because the objects may be destroyed during the waits.
	/// </summary>
	private IEnumerator ServerBankAlertedEnumerator(PlayerNPCDetection detection, List<PlayerController> controllers)
	{
		if (detection)
		{
			detection.enabled = false;
		}
		foreach (PlayerController playerController in controllers)
		{
			// Marking the players first blocks the same players from being kicked again by a
			// further aggressive event.
			this.detectedControllers.Add(playerController);
		}
		yield return new WaitForSeconds(0.1f);
		foreach (PlayerController player in controllers)
		{
			if (player)
			{
				// The sting RPC goes only to the owner of each player, so only that client hears
				// it.
				this.networkObject.SendRPC(this.RPC_CLIENT_PLAY_KICKEDOUT_ONESHOT, player.networkObject.GetOwner(), Array.Empty<object>());
			}
		}
		if (detection && this.detectionDialogs != null && this.detectionDialogs.Length != 0)
		{
			detection.enabled = false;
			yield return this.ServerPlayDetectionDialog(detection, controllers);
		}
		else
		{
			yield return new WaitForSeconds(3f);
		}
		foreach (PlayerController player in controllers)
		{
			if (player)
			{
				// The -1 argument is passed to ClientRequestRespawn exactly as shown.
				player.ClientRequestRespawn(-1);
			}
		}
		yield return new WaitForSeconds(0.5f);
		if (detection)
		{
			detection.enabled = true;
			// The NPC's spook meter is set back to 0 so it starts fresh.
			detection.ServerSetSpookOMeter(0f, false, null);
		}
		foreach (PlayerController player in controllers)
		{
			// Players are removed even if destroyed, so the set does not keep stale entries.
			this.detectedControllers.Remove(player);
		}
	}

	/// <summary>
	/// The guard is the nearest HawkNetworkBehaviour up the hierarchy, and its network ID lets
	/// clients aim the camera at it. Without one, the dialog is skipped and the caller moves
	/// straight on to the respawns, with no wait.
	/// </summary>
	private IEnumerator ServerPlayDetectionDialog(PlayerNPCDetection detection, List<PlayerController> controllers)
	{
		HawkNetworkBehaviour guardBehaviour = detection.GetComponentInParent<HawkNetworkBehaviour>();
		if (!guardBehaviour)
		{
			yield break;
		}
		// The index is sent as a byte, so only the first 256 dialogs can be chosen.
		byte randomDialogIndex = (byte)UnityEngine.Random.Range(0, this.detectionDialogs.Length);
		WaitForSeconds sceneLoadWait = new WaitForSeconds(2f);
		MissionDialogScriptableObject missionDialogScriptableObject = this.detectionDialogs[(int)randomDialogIndex];
		MissionDialogData[] dialogDatas = missionDialogScriptableObject.GetDialogDatas();
		int i = 0;
		while (i < dialogDatas.Length)
		{
			byte lineIndex = (byte)i;
			foreach (PlayerController playerController in controllers)
			{
				if (playerController)
				{
					// Payload order must match the reads in ClientPlayDetection: show flag, player
					// ID, dialog index, line index, guard ID.
					this.networkObject.SendRPC(this.RPC_CLIENT_PLAY_DETECTION, playerController.networkObject.GetOwner(), new object[]
					{
						true,
						playerController.networkObject.GetNetworkID(),
						randomDialogIndex,
						lineIndex,
						guardBehaviour.networkObject.GetNetworkID()
					});
				}
			}
			// Each line is held for 2 seconds before the next one is sent.
			yield return sceneLoadWait;
			i++;
		}
		yield return new WaitForSeconds(2f);
		foreach (PlayerController player in controllers)
		{
			if (player)
			{
				// The false flag tells the client to hide the dialog and end its cutscene; no
				// indices follow.
				this.networkObject.SendRPC(this.RPC_CLIENT_PLAY_DETECTION, player.networkObject.GetOwner(), new object[]
				{
					false,
					player.networkObject.GetNetworkID()
				});
			}
		}
	}

	private void ClientPlayKickedoutOneshot(HawkNetReader reader, HawkRPCInfo info)
	{
		if (!string.IsNullOrEmpty(this.kickedOutOneshot2d))
		{
			// Plays at the origin. An empty event path plays nothing.
			RuntimeManager.PlayOneShot(this.kickedOutOneshot2d, default(Vector3));
		}
	}

	private void ClientPlayDetection(HawkNetReader reader, HawkRPCInfo info)
	{
		// Read order must follow the payloads built in ServerPlayDetectionDialog.
		bool showLine = reader.ReadBoolean();
		PlayerController playerControllerByNetworkID = UnitySingleton<GameInstance>.Instance.GetPlayerControllerByNetworkID(reader.ReadUInt32());
		if (!playerControllerByNetworkID)
		{
			return;
		}
		// Only the machine where the addressed player is local shows anything.
		if (!playerControllerByNetworkID.IsLocal())
		{
			return;
		}
		PlayerBasedUI playerBasedUI = playerControllerByNetworkID.GetPlayerBasedUI();
		if (!playerBasedUI)
		{
			return;
		}
		UIPlayerBasedMissionCanvas uimissionCanvas = playerBasedUI.GetUIMissionCanvas();
		if (!uimissionCanvas)
		{
			return;
		}
		if (showLine)
		{
			bool ownsCutscene = false;
			// The dialog is shown only while this component owns the player's cutscene. It
			// continues one it started, or starts one if none is playing. If another cutscene is
			// running, the line is dropped and the rest of the payload is left unread.
			if (!UnitySingleton<WorldMissionManager>.Instance.IsPlayingCutscene(this, playerControllerByNetworkID))
			{
				if (!UnitySingleton<WorldMissionManager>.Instance.IsPlayingCutscene(playerControllerByNetworkID))
				{
					UnitySingleton<WorldMissionManager>.Instance.StartCutscene(this, playerControllerByNetworkID, false, false);
					ownsCutscene = true;
				}
			}
			else
			{
				ownsCutscene = true;
			}
			if (ownsCutscene)
			{
				byte dialogIndex = reader.ReadByte();
				byte lineIndex = reader.ReadByte();
				HawkNetworkBehaviour hawkNetworkBehaviour = HawkNetworkManager.DefaultInstance.FindNetworkBehaviour(reader.ReadUInt32());
				if (hawkNetworkBehaviour)
				{
					CameraFocus componentInChildren = hawkNetworkBehaviour.GetComponentInChildren<CameraFocus>();
					// The camera focus is set only when it differs, so repeated lines do not reset
					// it.
					if (componentInChildren && playerControllerByNetworkID.GetCurrentCameraFocus() != componentInChildren)
					{
						playerControllerByNetworkID.SetOwnerCameraFocus(componentInChildren, true);
					}
				}
				// Both indices are range-checked against this client's detectionDialogs, which
				// must be in the same order as the server's array.
				if (this.detectionDialogs.Length > (int)dialogIndex)
				{
					MissionDialogScriptableObject missionDialogScriptableObject = this.detectionDialogs[(int)dialogIndex];
					if (missionDialogScriptableObject && missionDialogScriptableObject.GetDialogDatas().Length > (int)lineIndex)
					{
						uimissionCanvas.ShowMissionDialog(missionDialogScriptableObject.GetDialogDatas()[(int)lineIndex], false);
						return;
					}
				}
			}
		}
		else if (UnitySingleton<WorldMissionManager>.Instance.IsPlayingCutscene(this, playerControllerByNetworkID))
		{
			uimissionCanvas.HideMissionDialog(0f);
			UnitySingleton<WorldMissionManager>.Instance.StopCutscene(this, playerControllerByNetworkID, false);
		}
	}

	[SerializeField]
	[EventRef]
	private string kickedOutOneshot2d = "event:/Music/Stings/BankMission_Sting_Fail";

	[SerializeField]
	private WobblyAudioCameraTrigger cameraTrigger;

	[SerializeField]
	private PlayerNPCDetection[] detectionNPCs;

	[SerializeField]
	private string[] detectionNPCGuids;

	[SerializeField]
	private MissionDialogScriptableObject[] detectionDialogs;

	private byte RPC_CLIENT_PLAY_DETECTION;

	private byte RPC_CLIENT_PLAY_KICKEDOUT_ONESHOT;

	private List<PlayerVisibilityRenderer> detectionIconsVisibilities;

	/// <summary>
	/// Players currently going through the kick-out sequence.
	/// </summary>
	private HashSet<PlayerController> detectedControllers = new HashSet<PlayerController>();
}
