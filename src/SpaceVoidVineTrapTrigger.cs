/*
 * Vine trap that, when a non-trigger collider enters its trigger while its animation is idle,
 * raises a UnityEvent on the server and sends an RPC so every peer plays the trap clip.
 */
using HawkNetworking;
using UnityEngine;
using UnityEngine.Events;

public class SpaceVoidVineTrapTrigger : HawkNetworkBehaviour
{
	byte RPC_CLIENT_PLAY;
	
	[SerializeField] Animation animation;
	[SerializeField] AnimationClip triggerClip;
	[SerializeField] ColliderTriggerEvent triggerEvent;

	public UnityEvent onServerTriggerTrap;

	protected override void RegisterRPCs(HawkNetworkObject networkObject) {
		base.RegisterRPCs(networkObject);
		RPC_CLIENT_PLAY = networkObject.RegisterRPC(ClientPlay, RPCValidateMask.Server);
	}

	protected override void NetworkStart(HawkNetworkObject networkObject) {
		base.NetworkStart(networkObject);
		
		triggerEvent.onTriggerEnter.AddListener(OnColliderTriggerEvent);
	}

	void OnColliderTriggerEvent(ColliderTriggerEvent trigger, Collider collider) {
		if (collider.isTrigger) {
			return;
		}

		// A playing animation blocks any new trigger until the clip finishes.
		if (!animation || animation.isPlaying) {
			return;
		}

		if (networkObject == null) {
			return;
		}
		
		// Any peer that sees the collision sends the play RPC, but only the server raises
		// onServerTriggerTrap.
		if (networkObject.IsServer()) {
			onServerTriggerTrap?.Invoke();
		}
		networkObject.SendRPC(RPC_CLIENT_PLAY, RPCRecievers.All);
	}

	void ClientPlay(HawkNetReader reader, HawkRPCInfo info) {
		if (animation && triggerClip) {
			animation.Play(triggerClip.name);
			// Sample applies the clip's first frame at once instead of waiting for the next
			// animation update.
			animation.Sample();
		}
	}
}
