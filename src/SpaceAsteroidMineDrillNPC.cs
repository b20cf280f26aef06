/*
 * Turns an IWobblySetBool signal into a server-broadcast RPC, so every peer plays the
 * mission-trigger dialog and the trigger animation.
 */
using FMODUnity;
using HawkNetworking;
using UnityEngine;

public class SpaceAsteroidMineDrillNPC : HawkNetworkSubBehaviour, IWobblySetBool
{
	private byte RPC_CLIENT_TRIGGER;

	[SerializeField] private MissionCommonComponentAnimation triggerAnimation;
	[SerializeField] private PlayerNPCDialog dialog;
	[SerializeField] private NPCDialogScriptableObject dialogScriptableObject;

	public override void RegisterRPCs(HawkNetworkObject networkObject)
	{
		base.RegisterRPCs(networkObject);

		RPC_CLIENT_TRIGGER = networkObject.RegisterRPC(ClientTrigger, RPCValidateMask.Server);
	}

	private void ServerTrigger()
	{
		// Calls on non-server peers are dropped, so only the server broadcasts the trigger.
		if (networkObject == null || !networkObject.IsServer())
			return;

		networkObject.SendRPC(RPC_CLIENT_TRIGGER, RPCRecievers.All);
	}

    private void ClientTrigger(HawkNetReader reader, HawkRPCInfo info)
	{
		if (dialog && dialogScriptableObject)
			dialog.PlayDialog(dialogScriptableObject, NPCDialogType.MissionTrigger, true, null);

		if(triggerAnimation)
			triggerAnimation.PlayState();
	}

	/// <summary>
	/// The value is ignored; any Set or Toggle fires the trigger.
	/// </summary>
	public void Set(bool bValue)
	{
		ServerTrigger();
	}

	public void Toggle()
	{
		ServerTrigger();
	}
}
