/*
 * Lets the server point one player's look-at camera focus on this object at a target.
 * ServerSetTarget sends the controller's and the target's network IDs to that controller's owner.
 * ClientSetTarget resolves both IDs and switches that player's camera focus, unless the player is
 * in free cam.
 */
using HawkNetworking;
using UnityEngine;

public class SpaceWorldBoundCamera : HawkNetworkBehaviour
{
	private byte RPC_CLIENT_SET_TARGET;

	protected override void RegisterRPCs(HawkNetworkObject networkObject)
	{
		base.RegisterRPCs(networkObject);
		// The client handler is accepted only when the server sends it.
		RPC_CLIENT_SET_TARGET = networkObject.RegisterRPC(ClientSetTarget, RPCValidateMask.Server);
	}

	public void ServerSetTarget(HawkNetworkBehaviour target, PlayerController controller)
	{
		if (networkObject != null && networkObject.IsServer() && target != null && controller != null)
		{
			networkObject.SendRPC(RPC_CLIENT_SET_TARGET, controller.networkObject.GetOwner(), controller.networkObject.GetNetworkID(), target.networkObject.GetNetworkID());
		}
	}

	private void ClientSetTarget(HawkNetReader reader, HawkRPCInfo info)
	{
		// Reads must follow the send order: controller ID first, then target ID.
		PlayerController playerControllerByNetworkID = UnitySingleton<GameInstance>.Instance.GetPlayerControllerByNetworkID(reader.ReadUInt32());
		if (playerControllerByNetworkID)
		{
			HawkNetworkBehaviour hawkNetworkBehaviour = HawkNetworkManager.DefaultInstance.FindNetworkBehaviour(reader.ReadUInt32());
			if (hawkNetworkBehaviour)
			{
				CameraFocusLookAtTarget component = GetComponent<CameraFocusLookAtTarget>();
				if (component && !playerControllerByNetworkID.IsInFreeCam())
				{
					component.SetTarget(hawkNetworkBehaviour.transform);
					playerControllerByNetworkID.SetOwnerCameraFocus(component, bSetGroupMemberFocus: true);
				}
			}
		}
	}
}
