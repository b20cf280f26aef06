/*
 * Runs a networked customize station for space ships. The server watches a trigger volume, and
 * once a landed space ship driven by its owner and carrying a customize component sits alone in
 * it, the server locks the ship, makes it indestructible and tells the driver's client to open a
 * customization display. That client spawns the display through Addressables and later sends
 * either an apply request carrying serialized customize data or a cancel request. The server
 * checks that the sender drives the active vehicle, applies the data if asked, then exits the
 * shop, which clears the session and broadcasts an in-use flag that toggles scene objects on every
 * peer. A separate notification trigger tells local drivers why their vehicle cannot be
 * customized.
 */
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using FMODUnity;
using Game;
using HawkNetworking;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Localization;
using UnityEngine.ResourceManagement.AsyncOperations;

internal class SpaceShipVehicleCustomizeShop : HawkNetworkBehaviour, IVehicleCustomizeShop
{
	/// <summary>
	/// RPC ids are filled in by RegisterRPCs and used as the first argument of every SendRPC below.
	/// </summary>
	private byte RPC_CLIENT_PLAYER_VEHICLE_ENTERED_SHOP;

	private byte RPC_CLIENT_PLAYER_VEHICLE_EXITED_SHOP;

	private byte RPC_SERVER_REQUEST_CANCEL;

	private byte RPC_SERVER_REQUEST_APPLY;

	private byte RPC_CLIENT_SET_IN_USE;

	[SerializeField]
	private VehicleTriggerEvent vehicleTriggerEvent;

	[SerializeField]
	private VehicleTriggerEvent ensureOnlyOneVehicleTriggerEvent;

	[SerializeField]
	private AssetReference customizeShopDisplayPrefab;

	[SerializeField]
	private AssetReference overrideUIPrefab;

	[SerializeField]
	private VehicleTriggerEventNetworked notificationTrigger;

	[SerializeField]
	private GameObject[] showWhenInUse;

	[SerializeField]
	private GameObject[] showWhenNotInUse;

	[SerializeField]
	private LocalizedString nonPersonalVehicleText;

	[SerializeField]
	private LocalizedString nonCustomizableVehicleText;

	[SerializeField]
	private LocalizedString nonSpaceShipVehicleText;

	/// <summary>
	/// Set only on the server while a session runs; a non-null value makes InUse report true.
	/// </summary>
	private PlayerVehicle activeVehicle;

	/// <summary>
	/// The ship from the last session; a new session waits until the shop trigger reports this ship
	/// leaving.
	/// </summary>
	private PlayerVehicle waitingForVehicleToLeave;

	private PlayerController activeController;

	private VehicleCustomizeShopDisplay activeDisplay;

	/// <summary>
	/// Non-null while the server coroutine runs, so only one coroutine handles trigger entries at a
	/// time.
	/// </summary>
	private Coroutine serverTriggerCoroutine;

	/// <summary>
	/// Replicated flag from ClientSetInUse; InUse falls back to it when no active vehicle is held.
	/// </summary>
	private bool bInUse;

	/// <summary>
	/// Blocks a second async display spawn while the first is still loading.
	/// </summary>
	private bool bSpawningDisplay;

	[SerializeField]
	private int cost = 50;

	protected override void OnDestroy()
	{
		base.OnDestroy();
	}

	protected override void RegisterRPCs(HawkNetworkObject networkObject)
	{
		base.RegisterRPCs(networkObject);
		// Client-bound RPCs are validated against the server, while the two request RPCs take no
		// mask, so their handlers check the sender themselves.
		RPC_CLIENT_PLAYER_VEHICLE_ENTERED_SHOP = networkObject.RegisterRPC(ClientPlayerVehicleEnteredShop, RPCValidateMask.Server);
		RPC_CLIENT_PLAYER_VEHICLE_EXITED_SHOP = networkObject.RegisterRPC(ClientPlayerVehicleExitedShop, RPCValidateMask.Server);
		RPC_SERVER_REQUEST_CANCEL = networkObject.RegisterRPC(ServerRequestCancel);
		RPC_SERVER_REQUEST_APPLY = networkObject.RegisterRPC(ServerRequestApply);
		RPC_CLIENT_SET_IN_USE = networkObject.RegisterRPC(ClientSetInUse, RPCValidateMask.Server);
	}

	protected override void NetworkStart(HawkNetworkObject networkObject)
	{
		base.NetworkStart(networkObject);
		vehicleTriggerEvent.onVehicleEntered += OnVehicleEnteredShopTrigger;
		vehicleTriggerEvent.onVehicleExited += OnVehicleExitedShopTrigger;
		notificationTrigger.onVehicleEntered += OnNotficationVehicleEntered;
		notificationTrigger.onVehicleExited += OnNotficationVehicleExited;
		// Starts with the not-in-use visuals until a ClientSetInUse RPC arrives.
		UpdateInUse(bInUse: false);
	}

	private IEnumerator ServerEnterTriggerEnumerator()
	{
		// The list is fetched once and read again on each pass of the loops below.
		List<PlayerVehicle> vehicles = vehicleTriggerEvent.GetVehicles();
		// Waits until the ship from the previous session has left the trigger.
		while (waitingForVehicleToLeave ? true : false)
		{
			yield return null;
		}
		// After one second, polls each frame until a qualifying ship is found or the trigger
		// empties; if it empties, no session starts.
		yield return new WaitForSeconds(1f);
		do
		{
			yield return null;
		}
		while (vehicles.Count != 0 && !ContainsValidPersonalVehicleWithOwner(vehicles, out _));
		PlayerVehicle inUseVehicle = null;
		// The second trigger must hold exactly one vehicle, so a crowded bay starts no session.
		if (ContainsValidPersonalVehicleWithOwner(vehicles, out inUseVehicle) && ensureOnlyOneVehicleTriggerEvent.GetVehicles().Count == 1)
		{
			PlayerController driverPlayerController = inUseVehicle.GetDriverPlayerController();
			ServerEnterShop(inUseVehicle, driverPlayerController);
			inUseVehicle.SetLockMovement(this, bLockMovement: true);
		}
		// Holds until the session ends and InUse reports false.
		while (InUse())
		{
			yield return null;
		}
		yield return null;
		// The ship may have been vanished when its driver died, so only a still-active ship is
		// unlocked and recorded as the one to wait for.
		if (inUseVehicle && inUseVehicle.gameObject.activeInHierarchy)
		{
			waitingForVehicleToLeave = inUseVehicle;
			inUseVehicle.SetLockMovement(this, bLockMovement: false);
		}
		// Clearing this lets the next trigger entry start a new coroutine.
		serverTriggerCoroutine = null;
	}

	/// <summary>
	/// Null arrays and destroyed entries are skipped; the two groups are always set to opposite
	/// states.
	/// </summary>
	private void UpdateInUse(bool bInUse)
	{
		if (showWhenInUse != null)
		{
			foreach (GameObject gameObject in showWhenInUse)
			{
				if (gameObject)
				{
					gameObject.SetActive(bInUse);
				}
			}
		}
		if (showWhenNotInUse != null)
		{
			foreach (GameObject gameObject in showWhenNotInUse)
			{
				if (gameObject)
				{
					gameObject.SetActive(!bInUse);
				}
			}
		}
	}

	private void ServerEnterShop(PlayerVehicle playerVehicle, PlayerController driverController)
	{
		if (InUse())
		{
			Debug.LogError("The shop is already in use!");
			return;
		}
		activeVehicle = playerVehicle;
		activeController = driverController;
		// The vehicle is reset before it becomes indestructible for the whole session.
		PlayerVehicleDestructable component = activeVehicle.GetComponent<PlayerVehicleDestructable>();
		if (component)
		{
			component.ServerResetVehicle();
		}
		playerVehicle.SetIndestructable(this, bIndestructable: true);
		// A driver death ends the session; ServerExitShop removes this handler again.
		activeController.onServerPlayerDestroyed += OnServerShopPlayerDestroyed;
		// Sent only to the driver's owning connection, with the vehicle id first and then the
		// controller id, the order ClientPlayerVehicleEnteredShop reads them in.
		networkObject.SendRPC(RPC_CLIENT_PLAYER_VEHICLE_ENTERED_SHOP, driverController.networkObject.GetOwner(), playerVehicle.networkObject.GetNetworkID(), driverController.networkObject.GetNetworkID());
		networkObject.SendRPC(RPC_CLIENT_SET_IN_USE, bReliable: true, RPCRecievers.All, bInUse: true);
	}

	private void ServerExitShop()
	{
		// Returns on clients and once the network object is gone, and does nothing when no session
		// is active.
		if (networkObject == null || !networkObject.IsServer())
		{
			return;
		}
		if (!activeController || !activeVehicle)
		{
			return;
		}
		activeController.onServerPlayerDestroyed -= OnServerShopPlayerDestroyed;
		activeVehicle.SetIndestructable(this, bIndestructable: false);
		// The exit RPC carries the same ids in the same order as the enter RPC, so the driver's
		// client can tear down its display.
		networkObject.SendRPC(RPC_CLIENT_PLAYER_VEHICLE_EXITED_SHOP, activeController.networkObject.GetOwner(), activeVehicle.networkObject.GetNetworkID(), activeController.networkObject.GetNetworkID());
		networkObject.SendRPC(RPC_CLIENT_SET_IN_USE, bReliable: true, RPCRecievers.All, bInUse: false);
		activeVehicle = null;
		activeController = null;
	}

	private void OnServerShopPlayerDestroyed(PlayerController playerController, PlayerCharacter playerCharacter)
	{
		if (activeVehicle)
		{
			// The vehicle is removed before the session is closed.
			VanishComponent.VanishAndDestroy(activeVehicle.gameObject);
		}
		ServerExitShop();
	}

	/// <summary>
	/// Returns the first vehicle in list order whose driver owns it, that is a space ship with a
	/// customize component on itself or a parent, and whose movement reports it has landed.
	/// </summary>
	private bool ContainsValidPersonalVehicleWithOwner(List<PlayerVehicle> vehicles, out PlayerVehicle vehicle)
	{
		vehicle = null;
		for (int i = 0; i < vehicles.Count; i++)
		{
			if (vehicles[i].IsDriverTheOwner() && vehicles[i] is PlayerSpaceShip && vehicles[i].GetComponentInParent<PlayerVehicleCustomizeBase>())
			{
				PlayerSpaceShipMovement component = vehicles[i].GetComponent<PlayerSpaceShipMovement>();
				if (component && component.HasLanded())
				{
					vehicle = vehicles[i];
					return true;
				}
			}
		}
		return false;
	}

	public void RequestCancel(PlayerController playerController)
	{
		// Only a local controller sends the request; the server checks the sender again.
		if (playerController && playerController.IsLocal() && networkObject != null && playerController && playerController.IsLocal())
		{
			networkObject.SendRPC(RPC_SERVER_REQUEST_CANCEL, RPCRecievers.Server, playerController.networkObject.GetNetworkID());
		}
	}

	public void RequestBuy(PlayerController playerController, VehicleCustomizeDataBase vehicleCustomizeData)
	{
		if (playerController && playerController.IsLocal() && networkObject != null && playerController && playerController.IsLocal())
		{
			// Payload is the controller id followed by the serialized data as a length-prefixed
			// byte block, read in that order by ServerRequestApply.
			networkObject.SendRPC(RPC_SERVER_REQUEST_APPLY, RPCRecievers.Server, playerController.networkObject.GetNetworkID(), vehicleCustomizeData.SerializeNonAlloc());
		}
	}

	private void OnNotficationVehicleEntered(PlayerVehicle playerVehicle)
	{
		PlayerController driverPlayerController = playerVehicle.GetDriverPlayerController();
		if (driverPlayerController && driverPlayerController.IsLocal())
		{
			// Driver-change events are followed only for local drivers, so the notification
			// follows whoever takes the seat.
			playerVehicle.onPlayerDriverChanged += OnNotficationVehicleDriverChanged;
		}
		UpdateNotification(playerVehicle);
	}

	/// <summary>
	/// Picks one message: a non-space-ship vehicle gets the space-ship text, a ship that is not the
	/// driver's personal vehicle gets the personal text, and a personal ship without a customize
	/// component on itself gets the customizable text; a qualifying ship shows nothing.
	/// </summary>
	private void UpdateNotification(PlayerVehicle playerVehicle)
	{
		if (!playerVehicle)
		{
			return;
		}
		PlayerController driverPlayerController = playerVehicle.GetDriverPlayerController();
		if (driverPlayerController && driverPlayerController.IsLocal())
		{
			if (playerVehicle is PlayerSpaceShip)
			{
				if (!playerVehicle.IsPersonalVehicle(driverPlayerController))
				{
					PlayerControllerInteractor playerControllerInteractor = driverPlayerController.GetPlayerControllerInteractor();
					if (playerControllerInteractor)
					{
						playerControllerInteractor.ShowInteractNotification(this, null, nonPersonalVehicleText.GetLocalizedString(), false);
					}
				}
				else if (!playerVehicle.GetComponent<PlayerVehicleCustomizeBase>())
				{
					PlayerControllerInteractor playerControllerInteractor = driverPlayerController.GetPlayerControllerInteractor();
					if (playerControllerInteractor)
					{
						playerControllerInteractor.ShowInteractNotification(this, null, nonCustomizableVehicleText.GetLocalizedString(), false);
					}
				}
			}
			else
			{
				PlayerControllerInteractor playerControllerInteractor = driverPlayerController.GetPlayerControllerInteractor();
				if (playerControllerInteractor)
				{
					playerControllerInteractor.ShowInteractNotification(this, null, nonSpaceShipVehicleText.GetLocalizedString(), false);
				}
			}
		}
	}

	/// <summary>
	/// Hides the notification for a local driver who left the seat and recomputes it for a local
	/// driver who took it, finding the vehicle from the interact action's parents.
	/// </summary>
	private void OnNotficationVehicleDriverChanged(ActionEnterExitInteract actionInteract, PlayerController previousDriver, PlayerController currentDriver)
	{
		if (previousDriver && previousDriver.IsLocal())
		{
			PlayerControllerInteractor playerControllerInteractor = previousDriver.GetPlayerControllerInteractor();
			if (playerControllerInteractor)
			{
				playerControllerInteractor.HideInteractNotification(this);
			}
		}
		if (currentDriver && currentDriver.IsLocal())
		{
			UpdateNotification(actionInteract.GetComponentInParent<PlayerVehicle>());
		}
	}

	private void OnNotficationVehicleExited(PlayerVehicle playerVehicle)
	{
		// Unsubscribed for every vehicle, matching the conditional subscribe on entry.
		playerVehicle.onPlayerDriverChanged -= OnNotficationVehicleDriverChanged;
		PlayerController driverPlayerController = playerVehicle.GetDriverPlayerController();
		if (driverPlayerController && driverPlayerController.IsLocal())
		{
			PlayerControllerInteractor playerControllerInteractor = driverPlayerController.GetPlayerControllerInteractor();
			if (playerControllerInteractor)
			{
				playerControllerInteractor.HideInteractNotification(this);
			}
		}
	}

	private void OnVehicleEnteredShopTrigger(PlayerVehicle playerVehicle)
	{
		// Only the server reacts, and entries while the coroutine runs are ignored because it
		// reads the trigger's vehicles itself.
		if (networkObject.IsServer() && serverTriggerCoroutine == null)
		{
			serverTriggerCoroutine = StartCoroutine(ServerEnterTriggerEnumerator());
		}
	}

	private void OnVehicleExitedShopTrigger(PlayerVehicle playerVehicle)
	{
		// Only the ship recorded after a session clears the wait; other vehicles leaving change
		// nothing.
		if (waitingForVehicleToLeave == playerVehicle)
		{
			waitingForVehicleToLeave = null;
		}
	}

	private void ServerRequestApply(HawkNetReader reader, HawkRPCInfo info)
	{
		PlayerController playerControllerByNetworkID = GameInstance.Instance.GetPlayerControllerByNetworkID(reader.ReadUInt32());
		// Rejects the request unless the controller exists, is owned by the sending connection and
		// drives the active vehicle.
		if (!playerControllerByNetworkID || (object)playerControllerByNetworkID.networkObject.GetOwner() != (object)info.sender || !activeVehicle || activeVehicle.GetDriverPlayerController() != playerControllerByNetworkID)
		{
			return;
		}
		PlayerVehicleCustomizeBase vehicleCustomize = activeVehicle.GetVehicleCustomize();
		if (vehicleCustomize)
		{
			// The current data is exported first and then overwritten from the received bytes, so
			// it is deserialized into the vehicle's own customize data object before being
			// imported back.
			VehicleCustomizeDataBase vehicleCustomizeDataBase = vehicleCustomize.ExportVehicleCustomizeData();
			if (vehicleCustomizeDataBase != null)
			{
				vehicleCustomizeDataBase.Deserialize(reader.ReadBytesAndSize());
				vehicleCustomize.ImportVehicleCustomizeData(vehicleCustomizeDataBase);
				// If the vehicle has no customize component or exports nothing, the shop stays in
				// use.
				ServerExitShop();
			}
		}
	}

	private void ServerRequestCancel(HawkNetReader reader, HawkRPCInfo info)
	{
		PlayerController playerControllerByNetworkID = GameInstance.Instance.GetPlayerControllerByNetworkID(reader.ReadUInt32());
		if (playerControllerByNetworkID && (object)playerControllerByNetworkID.networkObject.GetOwner() == (object)info.sender && activeVehicle && activeVehicle.GetDriverPlayerController() == playerControllerByNetworkID)
		{
			ServerExitShop();
		}
	}

	private void ClientPlayerVehicleEnteredShop(HawkNetReader reader, HawkRPCInfo info)
	{
		// Only RPCs sent by the host are honoured.
		if (!info.sender.IsHost)
		{
			return;
		}
		PlayerVehicle playerVehicle = HawkNetworkManager.DefaultInstance.FindNetworkBehaviour<PlayerVehicle>(reader.ReadUInt32());
		PlayerController driverController = HawkNetworkManager.DefaultInstance.FindNetworkBehaviour<PlayerController>(reader.ReadUInt32());
		// Only the local driver opens a display, and only when none exists or is loading.
		if (!playerVehicle || !driverController || !driverController.IsLocal() || bSpawningDisplay || activeDisplay)
		{
			return;
		}
		bSpawningDisplay = true;
		// The display is spawned 5000 units above the origin with no rotation.
		customizeShopDisplayPrefab.InstantiateAsync(Vector3.up * 5000f, Quaternion.identity).Completed += delegate(AsyncOperationHandle<GameObject> x)
		{
			// The flag is cleared whatever the load status, so a failed load leaves no display and
			// allows another attempt.
			bSpawningDisplay = false;
			if (x.Status == AsyncOperationStatus.Succeeded)
			{
				VehicleCustomizeShopDisplay component = x.Result.GetComponent<VehicleCustomizeShopDisplay>();
				if (component)
				{
					activeDisplay = component;
					activeDisplay.SetOverridePrefabUI(overrideUIPrefab);
					activeDisplay.StartCustomize(this, driverController, playerVehicle);
				}
				else
				{
					// A loaded object without a display component is released again.
					x.Result.DestroyRelease();
				}
			}
		};
	}

	private void ClientPlayerVehicleExitedShop(HawkNetReader reader, HawkRPCInfo info)
	{
		if (!info.sender.IsHost)
		{
			return;
		}
		PlayerVehicle playerVehicle = HawkNetworkManager.DefaultInstance.FindNetworkBehaviour<PlayerVehicle>(reader.ReadUInt32());
		PlayerController playerController = HawkNetworkManager.DefaultInstance.FindNetworkBehaviour<PlayerController>(reader.ReadUInt32());
		if (playerVehicle && playerController && playerController.IsLocal() && activeDisplay)
		{
			// The display is stopped before its object is released, and the field is cleared so a
			// later enter RPC can spawn a new one.
			activeDisplay.StopCustomize(this, playerController, playerVehicle);
			activeDisplay.gameObject.DestroyRelease();
			activeDisplay = null;
		}
	}

	private void ClientSetInUse(HawkNetReader reader, HawkRPCInfo info)
	{
		// Runs on every peer, since the server broadcasts this RPC to all.
		bInUse = reader.ReadBoolean();
		UpdateInUse(bInUse);
	}

	/// <summary>
	/// True while the server holds an active vehicle; otherwise the replicated flag decides.
	/// </summary>
	public bool InUse()
	{
		if (!activeVehicle)
		{
			return bInUse;
		}
		return true;
	}

	/// <summary>
	/// Returns the serialized cost, 50 unless set in the inspector.
	/// </summary>
	public int GetCost()
	{
		return cost;
	}
}
