/*
 * One hole of the arcade, showing a worm or a miner. The client whose player called ShowGlyth
 * holds inputManager and owns the hole: Owner methods apply a change locally and send it to the
 * server, which checks the sender is the driver's owner and rebroadcasts it, while Client handlers
 * skip it on the owner, which already applied it. Update turns the player's button press into
 * OwnerWacked, whose outcome reaches the arcade through onSuccessHit or onFailedHit.
 */
using HawkNetworking;
using Rewired;
using UnityEngine;

internal class WormBoppersArcadeWorm : HawkNetworkSubBehaviour
{
	private byte RPC_CLIENT_UP;

	private byte RPC_CLIENT_DOWN;

	private byte RPC_CLIENT_WACKED;

	private byte RPC_CLIENT_SET_MODEL;

	private byte RPC_SERVER_UP;

	private byte RPC_SERVER_DOWN;

	private byte RPC_SERVER_WACKED;

	private byte RPC_SERVER_SET_MODEL;

	[SerializeField]
	private SpriteRenderer glythRenderer;

	[SerializeField]
	private string actionName;

	[SerializeField]
	private PlayerVisibilityRenderer glythVisRenderer;

	[SerializeField]
	private GameObject[] worms;

	[SerializeField]
	private GameObject[] miners;

	[SerializeField]
	private Animation animation;

	[SerializeField]
	private AnimationClip upClip;

	[SerializeField]
	private AnimationClip downClip;

	[SerializeField]
	private AnimationClip wacked_WormClip;

	[SerializeField]
	private AnimationClip wacked_NothingClip;

	[SerializeField]
	private AnimationClip wacked_MinerClip;

	[SerializeField]
	private Animation glythAnimation;

	[SerializeField]
	private AnimationClip glythPressedClip;

	/// <summary>
	/// Set only on the playing client; it gates every Owner method and makes Client RPC handlers
	/// ignore the echo of its own changes.
	/// </summary>
	private PlayerControllerInputManager inputManager;

	private GameObject activeModel;

	private ActionEnterExitInteract actionEnter;

	/// <summary>
	/// Set by OwnerUp on the owner only, cleared by a whack on every client; OwnerDown clears it on
	/// the owner.
	/// </summary>
	private bool bIsUp;

	/// <summary>
	/// True from OwnerWacked until AnimationEvent_FinishedWacking; blocks raising, lowering and a
	/// second whack, and is reset on disable so it cannot stay set.
	/// </summary>
	private bool bIsWacking;

	private float timeSinceShowGlyth;

	private bool bIsWorm = true;

	public event System.Action<WormBoppersArcadeWorm> onSuccessHit;

	public event System.Action<WormBoppersArcadeWorm> onFailedHit;

	/// <summary>
	/// Client RPCs are accepted only from the server; server RPCs only from the driver's owner via
	/// ValidateOwner.
	/// </summary>
	public override void RegisterRPCs(HawkNetworkObject networkObject)
	{
		base.RegisterRPCs(networkObject);
		RPC_CLIENT_UP = networkObject.RegisterRPC(ClientUp, RPCValidateMask.Server);
		RPC_CLIENT_DOWN = networkObject.RegisterRPC(ClientDown, RPCValidateMask.Server);
		RPC_CLIENT_WACKED = networkObject.RegisterRPC(ClientWacked, RPCValidateMask.Server);
		RPC_CLIENT_SET_MODEL = networkObject.RegisterRPC(ClientSetModel, RPCValidateMask.Server);
		RPC_SERVER_UP = networkObject.RegisterRPC(ServerUp, ValidateOwner);
		RPC_SERVER_DOWN = networkObject.RegisterRPC(ServerDown, ValidateOwner);
		RPC_SERVER_WACKED = networkObject.RegisterRPC(ServerWacked, ValidateOwner);
		RPC_SERVER_SET_MODEL = networkObject.RegisterRPC(ServerSetModel, ValidateOwner);
	}

	private void OnDisable()
	{
		bIsWacking = false;
	}

	private void OnDestroy()
	{
		onSuccessHit = null;
		onFailedHit = null;
	}

	/// <summary>
	/// Binds only while no player is bound; records the time for the input delay in Update and
	/// shows that player's button glyph.
	/// </summary>
	public void ShowGlyth(PlayerController playerController)
	{
		if (!inputManager && playerController)
		{
			timeSinceShowGlyth = Time.time;
			inputManager = playerController.GetPlayerControllerInputManager();
			if (glythVisRenderer)
			{
				glythVisRenderer.Show(playerController);
				if (glythVisRenderer.IsVisibleToAController())
				{
					glythVisRenderer.gameObject.SetActive(value: true);
				}
			}
			if (glythRenderer)
			{
				glythRenderer.sprite = InputGlyphs.GetGlyph(inputManager.GetRewiredPlayer(), actionName);
			}
		}
	}

	/// <summary>
	/// Unbinds only if this is the bound player's input manager, which stops input in Update and
	/// makes this client follow Client RPCs again.
	/// </summary>
	public void HideGlyth(PlayerController playerController)
	{
		if (playerController && !(inputManager != playerController.GetPlayerControllerInputManager()))
		{
			inputManager = null;
			if (glythVisRenderer)
			{
				glythVisRenderer.Hide(playerController);
				if (!glythVisRenderer.IsVisibleToAController())
				{
					glythVisRenderer.gameObject.SetActive(value: false);
				}
			}
		}
	}

	private void Update()
	{
		// Input is ignored for the first 0.2 s after ShowGlyth binds the player.
		if (!inputManager || !inputManager.IsGameplayInputEnabled() || Time.time - timeSinceShowGlyth < 0.2f)
		{
			return;
		}
		Player rewiredPlayer = inputManager.GetRewiredPlayer();
		if (rewiredPlayer != null)
		{
			if (rewiredPlayer.GetButtonDown(actionName))
			{
				if (glythAnimation && !glythAnimation.isPlaying)
				{
					glythAnimation.Play(glythPressedClip.name, PlayMode.StopAll);
				}
				OwnerWacked();
			}
			// The glyph sprite is refreshed every fifth frame rather than every frame.
			if (Time.frameCount % 5 == 0)
			{
				glythRenderer.sprite = InputGlyphs.GetGlyph(rewiredPlayer, actionName);
			}
		}
	}

	/// <summary>
	/// Chooses a random index in the chosen model array and applies it locally and through the
	/// server; only the owner can run it.
	/// </summary>
	public void OwnerSetModel(bool bWorm)
	{
		if (networkObject == null || !inputManager)
		{
			return;
		}
		if (bWorm)
		{
			byte bIndex = (byte)UnityEngine.Random.Range(0, worms.Length);
			networkObject.SendRPC(RPC_SERVER_SET_MODEL, RPCRecievers.Server, bWorm, bIndex);
			ClientSetModel_Internal(bWorm, bIndex);
		}
		else
		{
			byte bIndex = (byte)UnityEngine.Random.Range(0, miners.Length);
			networkObject.SendRPC(RPC_SERVER_SET_MODEL, RPCRecievers.Server, bWorm, bIndex);
			ClientSetModel_Internal(bWorm, bIndex);
		}
	}

	public void OwnerUp()
	{
		if (networkObject == null || !inputManager || bIsUp || bIsWacking)
		{
			return;
		}
		bIsUp = true;
		networkObject.SendRPC(RPC_SERVER_UP, RPCRecievers.Server);
		ClientUp_Internal();
	}

	/// <summary>
	/// Only a raised hole that is not being whacked can be lowered; the failure event fires only
	/// when a worm was showing, so letting a miner hide is not a miss.
	/// </summary>
	public void OwnerDown(bool bCallFailureEvent = true)
	{
		if (networkObject == null || !inputManager || !bIsUp || bIsWacking)
		{
			return;
		}
		bIsUp = false;
		bool isWorm = bIsWorm;
		networkObject.SendRPC(RPC_SERVER_DOWN, RPCRecievers.Server);
		ClientDown_Internal();
		if (bCallFailureEvent && isWorm)
		{
			this.onFailedHit?.Invoke(this);
		}
	}

	/// <summary>
	/// A press counts even when the hole is down: up with a worm raises onSuccessHit, while an
	/// empty hole or a miner raises onFailedHit.
	/// </summary>
	public void OwnerWacked()
	{
		if (networkObject == null || !inputManager || bIsWacking)
		{
			return;
		}
		bIsWacking = true;
		bool wasUp = bIsUp;
		bool isWorm = bIsWorm;
		networkObject.SendRPC(RPC_SERVER_WACKED, RPCRecievers.Server, wasUp, isWorm);
		ClientWacked_Internal(wasUp, isWorm);
		if (wasUp && isWorm)
		{
			this.onSuccessHit?.Invoke(this);
		}
		else
		{
			this.onFailedHit?.Invoke(this);
		}
	}

	/// <summary>
	/// Lifts the whack lock, letting the Owner methods run again, and hides the model.
	/// </summary>
	private void AnimationEvent_FinishedWacking()
	{
		bIsWacking = false;
		AnimationEvent_OnDown();
	}

	private void AnimationEvent_OnDown()
	{
		if (activeModel)
		{
			activeModel.gameObject.SetActive(value: false);
		}
	}

	private void ServerSetModel(HawkNetReader reader, HawkRPCInfo info)
	{
		bool isWorm = reader.ReadBoolean();
		byte bIndex = reader.ReadByte();
		networkObject.SendRPC(RPC_CLIENT_SET_MODEL, RPCRecievers.All, isWorm, bIndex);
	}

	private void ServerWacked(HawkNetReader reader, HawkRPCInfo info)
	{
		bool isUp = reader.ReadBoolean();
		bool isWorm = reader.ReadBoolean();
		networkObject.SendRPC(RPC_CLIENT_WACKED, RPCRecievers.All, isUp, isWorm);
	}

	private void ServerUp(HawkNetReader reader, HawkRPCInfo info)
	{
		networkObject.SendRPC(RPC_CLIENT_UP, RPCRecievers.All);
	}

	private void ServerDown(HawkNetReader reader, HawkRPCInfo info)
	{
		networkObject.SendRPC(RPC_CLIENT_DOWN, RPCRecievers.All);
	}

	/// <summary>
	/// Client handlers apply the server's broadcast only on clients without inputManager, since the
	/// owner applied the change before sending.
	/// </summary>
	private void ClientSetModel(HawkNetReader reader, HawkRPCInfo info)
	{
		if (!inputManager)
		{
			bool isWorm = reader.ReadBoolean();
			byte index = reader.ReadByte();
			ClientSetModel_Internal(isWorm, index);
		}
	}

	private void ClientUp(HawkNetReader reader, HawkRPCInfo info)
	{
		if (!inputManager)
		{
			ClientUp_Internal();
		}
	}

	private void ClientDown(HawkNetReader reader, HawkRPCInfo info)
	{
		if (!inputManager)
		{
			ClientDown_Internal();
		}
	}

	private void ClientWacked(HawkNetReader reader, HawkRPCInfo info)
	{
		if (!inputManager)
		{
			bool bIsUp = reader.ReadBoolean();
			bool isWorm = reader.ReadBoolean();
			ClientWacked_Internal(bIsUp, isWorm);
		}
	}

	/// <summary>
	/// Hides the previous model before showing the new one; an out-of-range index leaves nothing
	/// shown while activeModel still points at the hidden one.
	/// </summary>
	private void ClientSetModel_Internal(bool bIsWorm, byte index)
	{
		this.bIsWorm = bIsWorm;
		if (activeModel)
		{
			activeModel.SetActive(value: false);
		}
		if (bIsWorm)
		{
			if (worms != null && worms.Length != 0 && worms.Length > index)
			{
				worms[index].SetActive(value: true);
				activeModel = worms[index];
			}
		}
		else if (miners != null && miners.Length != 0 && miners.Length > index)
		{
			miners[index].SetActive(value: true);
			activeModel = miners[index];
		}
	}

	/// <summary>
	/// Picks the clip from the sent state: down plays the empty clip, up with a worm the worm clip,
	/// up with a miner the miner clip; every client then treats the hole as down.
	/// </summary>
	private void ClientWacked_Internal(bool bIsUp, bool bIsWorm)
	{
		if (animation)
		{
			if (!bIsUp)
			{
				animation.Play(wacked_NothingClip.name);
			}
			else if (bIsWorm)
			{
				animation.Play(wacked_WormClip.name);
			}
			else
			{
				animation.Play(wacked_MinerClip.name);
			}
		}
		this.bIsUp = false;
	}

	private void ClientDown_Internal()
	{
		if (animation && downClip)
		{
			animation.Play(downClip.name);
		}
	}

	private void ClientUp_Internal()
	{
		if (animation && upClip)
		{
			animation.Play(upClip.name);
		}
	}

	/// <summary>
	/// Passes only when a driver exists and the sender owns the driver controller's network object.
	/// </summary>
	private bool ValidateOwner(HawkRPCValidateInfo validateInfo)
	{
		if (!actionEnter)
		{
			return false;
		}
		if (!actionEnter.GetDriverController())
		{
			return false;
		}
		return validateInfo.sender == actionEnter.GetVehicleInfo().GetDriverController().networkObject.GetOwner();
	}

	internal void SetActionInteract(ActionEnterExitInteract actionEnter)
	{
		this.actionEnter = actionEnter;
	}

	/// <summary>
	/// Read by the arcade to find free holes and to wait for the rise to finish.
	/// </summary>
	public bool IsPlayingAnimation()
	{
		return animation.isPlaying;
	}

	public bool IsUp()
	{
		return bIsUp;
	}

	public bool IsAWorm()
	{
		return bIsWorm;
	}
}
