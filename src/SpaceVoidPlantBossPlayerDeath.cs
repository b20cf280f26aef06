/*
 * Death effect the server spawns for a caught player. It pins the player, shows their clothes,
 * plays a death clip on every peer, then kills the player and removes itself after the same delay.
 */
using HawkNetworking;
using UnityEngine;

class SpaceVoidPlantBossPlayerDeath : HawkNetworkBehaviour {
    byte RPC_CLIENT_ANIMATION;

	/// <summary>
	/// Both the vanish and the kill use this value plus 0.5, for example 3.1666… + 0.5 ≈ 3.67 s
	/// after the trigger.
	/// </summary>
	[SerializeField] float respawnAfterSeconds = 3.1666666666666665f;
	
	[SerializeField] CharacterCustomize customize;
	[SerializeField] CameraFocusLookAt cameraFocus;
	[SerializeField] Transform lockTransform;
	[SerializeField] Animation animation;
	[SerializeField] AnimationClip deathClip;
	
	protected override void RegisterRPCs(HawkNetworkObject networkObject) {
		base.RegisterRPCs(networkObject);
		RPC_CLIENT_ANIMATION = networkObject.RegisterRPC(ClientAnimation, RPCValidateMask.Server);
	}
	
	public void ServerTrigger(PlayerCharacter playerCharacter) {
		if (networkObject == null || !networkObject.IsServer()) {
			return;
		}

		if (!playerCharacter) {
			return;
		}
		
		// Assign To LockTransform
		if (playerCharacter.GetPlayerController() is {} playerController && playerController) {
			if (lockTransform) {
				playerCharacter.SetPlayerPosition(lockTransform.position);
				// The joint ties the player's hip rigidbody to the lock point, so physics holds
				// the player in place.
				if (lockTransform.gameObject.AddComponent<FixedJoint>() is { } fixedJoint && fixedJoint) {
					fixedJoint.connectedBody = playerCharacter.GetHipRigidbody();
				}
			}
			
			playerController.SetOwnerCameraFocus(cameraFocus, true);
			
			if (customize) {
				customize.SetClothesData(playerCharacter.GetPlayerCharacterCustomize().GetClothesData());
			}
		}
		
		networkObject.SendRPC(RPC_CLIENT_ANIMATION, RPCRecievers.All);

		// Perform Death After Animation
		if (deathClip) {
			// Without a death clip, neither the vanish nor the kill is scheduled.
			VanishComponent.VanishAndDestroy(gameObject, respawnAfterSeconds + 0.5f);

			if (playerCharacter) {
				playerCharacter.Kill(respawnAfterSeconds + 0.5f);
			}
		}
	}

	// Client

	void ClientAnimation(HawkNetReader reader, HawkRPCInfo info) {
		if (animation && deathClip) {
			animation.Play(deathClip.name);
		}
	}
}
