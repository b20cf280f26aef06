/*
 * Reveals and ejects a networked key, with the server driving each step. ServerSpawnKey broadcasts
 * an RPC so every peer queues the show clip. The two handlers named as animation events return
 * early except on the server: one spawns the key prefab at the spawn transform and flings it
 * upward, and the other broadcasts a check so each peer can apply the variable setters. The RPC
 * ids are only meaningful after RegisterRPCs has run.
 */
using UnityEngine;
using HawkNetworking;
using UnityEngine.AddressableAssets;

public class AlienTransporterBallPuzzleKeyHolder : HawkNetworkBehaviour {
	private byte RPC_CLIENT_PLAY_SHOW_CLIP;
	private byte RPC_CLIENT_CHECK_APPLY_VARS;

	[SerializeField]
	private Animation animation;
	[SerializeField]
	private AnimationClip showClip;
	[SerializeField]
	private AssetReference keyPrefab;
	[SerializeField]
	private Transform keySpawnTransform;
	[SerializeField]
	private MissionCommonComponentRequirements completeRequirements;
	[SerializeField]
	private MissionCommonVarSetter[] setVariables;
	[SerializeField]
	private PlayerControllersRadius controllersRadius;

	protected override void RegisterRPCs(HawkNetworkObject networkObject) {
		base.RegisterRPCs(networkObject);
        RPC_CLIENT_PLAY_SHOW_CLIP = networkObject.RegisterRPC(ClientPlayShowClip, RPCValidateMask.NONE);
        RPC_CLIENT_CHECK_APPLY_VARS = networkObject.RegisterRPC(ClientCheckApplyVars, RPCValidateMask.NONE);
	}

	public void ServerSpawnKey() {
		if (networkObject == null || !networkObject.IsServer()) {
			return;
		}

        // Sent to all receivers, so the server plays the clip too; nothing else is recorded, so a
        // second call queues the clip a second time.
        networkObject.SendRPC(RPC_CLIENT_PLAY_SHOW_CLIP, RPCRecievers.All);
	}

	private void AnimationEvent_ApplyVars() {
		if (networkObject == null || !networkObject.IsServer()) {
			return;
		}

        networkObject.SendRPC(RPC_CLIENT_CHECK_APPLY_VARS, RPCRecievers.All);
	}

	private void AnimationEvent_SpawnKey() {
		if (networkObject == null || !networkObject.IsServer()) {
			return;
		}

        if (keyPrefab != null && keyPrefab.RuntimeKeyIsValid() && keySpawnTransform) {
            // The callback receives the spawned object, and a null result is skipped without
            // applying force.
            NetworkPrefab.SpawnNetworkPrefab(keyPrefab, (x) => {
                if (x) {
                    Rigidbody rigidbody = x.GetComponent<Rigidbody>();
                    if (rigidbody) {
                        // VelocityChange ignores mass, so the key leaves at 4.5 units per second
                        // along the spawn transform's up axis, whatever its Rigidbody weighs.
                        rigidbody.AddForce(keySpawnTransform.up * 4.5f, ForceMode.VelocityChange);
                    }
                }
            }, keySpawnTransform.position, keySpawnTransform.rotation);
        }
	}

    private void ClientCheckApplyVars(HawkNetReader reader, HawkRPCInfo info) {
	    // Runs on every peer, including the server, and both checks read local state, so the
	    // setters apply, in array order, only on peers where both pass.
	    if (completeRequirements.IsRequirementsMet()) {
			if (controllersRadius.HasControllers(true)) {
				for (int i = 0; i < setVariables.Length; i++) {
					setVariables[i].Apply();
				}
			}
		}
	}

	private void ClientPlayShowClip(HawkNetReader reader, HawkRPCInfo info) {
		if (animation && showClip) {
			animation.PlayQueued(showClip.name);
		}
	}
}
