/*
 * Runs a cube-delivery cutscene that every peer plays locally once the server sees a delivery. On
 * the server, a solid collider entering the delivery trigger is matched against the `deliveries`
 * array. The first delivery that accepts the cube's `DynamicObject` wins. The server then
 * broadcasts that delivery's index and a dialogue index, and vanishes the cube. Each receiver of
 * the RPC starts `PlayCutscene`. It focuses the camera, plays the optional animations and dialogue
 * in order, and applies the dialogue's completion variables.
 */
using System.Collections;
using System.Collections.Generic;
using HawkNetworking;
using UnityEngine;
using UnityEngine.Events;

public class CubeMissionDeliveryDialogue : HawkNetworkSubBehaviour {
  // Netcode Variables
  private byte RPC_CLIENT_CUBE_DELIVERED;

  // Serialize Fields
  [SerializeField]
  private CameraFocusTransition cameraFocus;
  [SerializeField]
  private CubeMissionDeliveryDialogueDelivery[] deliveries;
  [SerializeField]
  private PlayerControllersRadius cutsceneRadius;
  [SerializeField]
  private ColliderTriggerEvent deliveryTrigger;

  // Functions
  public override void RegisterRPCs(HawkNetworkObject networkObject) {
    base.RegisterRPCs(networkObject);
    
    // Registered with the Server validate mask, which matches the fact that only the server branch
    // of `OnDeliveryTriggerEnter` sends this RPC.
    RPC_CLIENT_CUBE_DELIVERED = networkObject.RegisterRPC(ClientCubeDelivered, RPCValidateMask.Server);
  }

  public override void NetworkStart(HawkNetworkObject networkObject) {
    base.NetworkStart(networkObject);

    deliveryTrigger.onTriggerEnter.AddListener(OnDeliveryTriggerEnter);
  }

  private void OnDeliveryTriggerEnter(ColliderTriggerEvent triggerEvent, Collider collider) {
    // Trigger colliders are ignored, so only solid bodies count as delivered cubes.
    if(collider.isTrigger) return;
    // Only the server decides deliveries; clients learn the result through the RPC.
    if(networkObject == null || !networkObject.IsServer()) return;

    DynamicObject dynObject = collider.GetComponentInParent<DynamicObject>();
    if(dynObject && dynObject.gameObject.activeInHierarchy) {
      // Deliveries are checked in array order, and the index is cast to byte, so entries past 255
      // would wrap.
      for(int i = 0; i < deliveries.Length; i++) {
        byte dialogueIndex;
        if(deliveries[i].IsAcceptedCube(dynObject, out dialogueIndex)) {
          byte deliveryIndex = (byte) i;
          // The two bytes are written in the same order that `ClientCubeDelivered` reads them
          // back.
          networkObject.SendRPC(RPC_CLIENT_CUBE_DELIVERED, RPCRecievers.All, deliveryIndex, dialogueIndex);

          // The cube is removed after the broadcast, and the return stops the scan, so one cube
          // completes at most one delivery.
          VanishComponent.VanishAndDestroy(dynObject.gameObject);
          return;
        }
      }
    }
  }

  private IEnumerator PlayCutscene(byte deliveredIndex, byte dialogIndex) {
    // The cutscene is started and later ended for whoever is in the radius, even when that list is
    // empty.
    List<PlayerController> controllers = cutsceneRadius.GetPlayerControllers();
    WorldMissionManager.Instance.StartCutscene(this, controllers, false, false);

    if(controllers.Count > 0) {
      if(cameraFocus) {
        yield return cameraFocus.SetToCamera(controllers);
      }

      // `deliveredIndex` comes from the network, so it is bounds-checked before indexing.
      if(deliveries != null && deliveries.Length > 0 && deliveries.Length > deliveredIndex) {
        CubeMissionDeliveryDialogueData dialogData = deliveries[deliveredIndex].GetDialogueData(dialogIndex);

        if(dialogData.preDialogAnimation) {
          dialogData.preDialogAnimation.PlayState();
          // One frame passes after `PlayState` before the animation is polled.
          yield return null;
          yield return new WaitUntil(() => !dialogData.preDialogAnimation.IsAnimationPlaying());
        }

        if(dialogData.dialog) {
          yield return dialogData.dialog.PlayDialogLocally(controllers);
        }

        if(dialogData.postDialogAnimation) {
          dialogData.postDialogAnimation.PlayState();
          yield return null;
          yield return new WaitUntil(() => !dialogData.postDialogAnimation.IsAnimationPlaying());
        }

        // Completion variables are applied only when at least one controller was in range.
        foreach(MissionCommonVarSetter varSetter in dialogData.completedVarSetters) {
          varSetter.Apply();
        }
      }
    }

    WorldMissionManager.Instance.EndCutscene(this, controllers);
  }

  // RPCS
  private void ClientCubeDelivered(HawkNetReader reader, HawkRPCInfo info) {
    byte deliveredIndex = reader.ReadByte();
    byte dialogIndex = reader.ReadByte();

    StartCoroutine(PlayCutscene(deliveredIndex, dialogIndex));
  }
}
