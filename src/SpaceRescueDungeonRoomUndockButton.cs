/*
 * Wraps a touch button that starts switched off. The server switches it on, and a press on the
 * server records it, switches the button off again with its event fired, and raises
 * onUndockButtonPressed.
 */
using System;
using HawkNetworking;
using UnityEngine;

public class SpaceRescueDungeonRoomUndockButton : HawkNetworkBehaviour
{
	[SerializeField]
	private TouchButtonSet undockButton;

	private bool bHasPressed;

	internal event Action<SpaceRescueDungeonRoomUndockButton> onUndockButtonPressed;

	protected override void NetworkPost(HawkNetworkObject networkObject)
	{
		base.NetworkPost(networkObject);
		undockButton.onButtonPressed.AddListener(OnUndockButtonPressed);
		// Switches off without firing its event, so nothing reacts to the starting state.
		undockButton.SetOn(on: false, fireEvent: false, checkMessage: false);
	}

	internal void ServerActivateUndockButton()
	{
		if (!(networkObject == null) && networkObject.IsServer() && undockButton)
		{
			undockButton.SetOn(on: true);
		}
	}

	private void OnUndockButtonPressed()
	{
		// Presses are acted on only on the server, so only the server ever records one.
		if (networkObject.IsServer())
		{
			bHasPressed = true;
			undockButton.SetOn(on: false, fireEvent: true, checkMessage: true);
			this.onUndockButtonPressed?.Invoke(this);
		}
	}

	internal bool HasPressedUndockButton()
	{
		return bHasPressed;
	}
}
