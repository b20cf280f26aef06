/*
 * Shows a lit or unlit object depending on whether the puzzle ball sits in its correct spot. The
 * server checks the slider's spot when the ball finishes sliding, and again one frame after a new
 * ball spawns. Changes are broadcast by RPC, and every peer, the server included, applies the flag
 * in ClientSetActivated. Subscribers to onServerActivateChanged are notified on the server at each
 * change.
 */
using HawkNetworking;
using System;
using System.Collections;
using UnityEngine;

public class AlienTransporterBallPuzzleBallLightActivate : HawkNetworkSubBehaviour
{
	private byte RPC_CLIENT_SET_ACTIVATED;

	[SerializeField]
	private GameObject activatedGameObject;

	[SerializeField]
	private GameObject nonActivatedGameObject;

	[SerializeField]
	private AlienTransporterBallPuzzleSlideToPreviousNode nodeSlider;

	/// <summary>
	/// Serialized starting state, applied in NetworkStart. Later joiners fall back to it when no
	/// buffered lit message exists.
	/// </summary>
	[SerializeField]
	private bool bActivated = false;

	public event Action<AlienTransporterBallPuzzleBallLightActivate> onServerActivateChanged;

	public override void RegisterRPCs(HawkNetworkObject networkObject)
	{
		base.RegisterRPCs(networkObject);
		RPC_CLIENT_SET_ACTIVATED = networkObject.RegisterRPC(ClientSetActivated);
	}

	public override void NetworkStart(HawkNetworkObject networkObject)
	{
		base.NetworkStart(networkObject);

		this.nodeSlider.onFinishedSlidingToPlace += OnFinishedSlidingToPlace;
		this.nodeSlider.GetBallPuzzle().onBallSpawned += OnBallSpawned;
		this.ActivatedChanged();
	}

	void OnDestroy()
	{
		this.onServerActivateChanged = null;
	}

	void OnBallSpawned(AlienTransporterBallPuzzle puzzle)
	{
		StartCoroutine(this.WaitForFrame(puzzle));
	}

	private IEnumerator WaitForFrame(AlienTransporterBallPuzzle puzzle)
	{
		// Delays the spot check by one frame after a ball spawns.
		yield return null;
		this.OnFinishedSlidingToPlace(puzzle);
	}

	void OnFinishedSlidingToPlace(AlienTransporterBallPuzzle ballPuzzle)
	{
		if (this.networkObject == null || !this.networkObject.IsServer())
		{
			return;
		}

		if (this.nodeSlider.IsBallInCorrectSpot())
		{
			if (!this.bActivated)
			{
				// Buffered to every peer, so clients and late joiners show the lit state too.
				this.networkObject.SendRPC(RPC_CLIENT_SET_ACTIVATED, true, RPCRecievers.All, true);
				this.onServerActivateChanged?.Invoke(this);
			}
		}
		else
		{
			if (this.bActivated)
			{
				// Clears the buffered "true" so later joiners don't see a stale lit state. The
				// "false" is sent unbuffered.
				this.networkObject.ClearBuffered(this.RPC_CLIENT_SET_ACTIVATED);
				this.networkObject.SendRPC(RPC_CLIENT_SET_ACTIVATED, RPCRecievers.All, false);
				this.onServerActivateChanged?.Invoke(this);
			}
		}
	}

	private void ActivatedChanged()
	{
		if (this.bActivated)
		{
			if (this.activatedGameObject)
			{
				this.activatedGameObject.SetActive(true);
			}

			if (this.nonActivatedGameObject)
			{
				this.nonActivatedGameObject.SetActive(false);
			}
		}
		else
		{
			if (this.activatedGameObject)
			{
				this.activatedGameObject.SetActive(false);
			}

			if (this.nonActivatedGameObject)
			{
				this.nonActivatedGameObject.SetActive(true);
			}
		}
	}

	private void ClientSetActivated(HawkNetReader reader, HawkRPCInfo info)
	{
		this.bActivated = reader.ReadBoolean();
		this.ActivatedChanged();
	}

	public bool IsActivated()
	{
		return this.bActivated;
	}
}
