/*
 * Runs an interaction-triggered cutscene that ends in a transition door. If requirements are met
 * and no cutscene is running, interacting starts a coroutine. It plays a dialog for the
 * interacting player, then shows a yes/no prompt that times out after 10 seconds. On yes, it
 * gathers controllers in the radius, optionally hides their minimap and instantiates the
 * Addressable cutscene under `spawnTransform`. It then runs the cutscene's sequence and releases
 * the instance. Finally it restores the minimap, applies completion variables, fades players back
 * in and asks the door to take them. `cutsceneCoroutine` doubles as the running flag that gates
 * interaction.
 */
using System.Collections;
using System.Collections.Generic;
using HawkNetworking;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Localization;
using UnityEngine.ResourceManagement.AsyncOperations;

public class MissionToTheMoonComponentTransition : MonoBehaviour {
  // Variables
  [Header("Settings")]
  [SerializeField]
  private bool bShowMinimap = true;
  [SerializeField]
  private float fadeOutSeconds = 1f;

  [Header("Note: The Cutscene must have a CutsceneSequence component on it")]
  [SerializeField]
  private AssetReference cutscenePrefab;
  [SerializeField]
  private MissionDialogScriptableObject dialog;
  [SerializeField]
  private ActionInteractBasic actionInteract;
   [SerializeField]
  private LocalizedString prompt_Title;
   [SerializeField]
  private LocalizedString prompt_Desc;
   [SerializeField]
  private LocalizedString prompt_Yes;
   [SerializeField]
  private LocalizedString prompt_No;
  [SerializeField]
  private PlayerControllersRadius controllersRadius;
  [SerializeField]
  private Transform spawnTransform;
  [SerializeField]
  private MissionCommonComponentRequirements requirements;
  [SerializeField]
  private MissionCommonVarSetter[] completedVars;
  [SerializeField]
  private TransitionDoor transitionDoor;

  // Private Variables
  Coroutine cutsceneCoroutine = null;
  /// <summary>
  /// Default handle stays invalid until `InstantiateAsync` runs, so `IsValid` guards every release.
  /// </summary>
  AsyncOperationHandle<GameObject> loadingHandle;

  void Awake() {
    actionInteract.onInteract += OnInteract;
    // Interaction is offered only while requirements hold and no cutscene is running.
    actionInteract.isAllowedToInteract.AddCallback(IsAllowedToInteract);
  }

  private void OnInteract(PlayerController controller) {
    if(cutsceneCoroutine == null) {
      if(requirements.IsRequirementsMet()) {
        cutsceneCoroutine = StartCoroutine(Cutscene(controller));
      }
    }
  }

  void OnDisable() {
    // Clearing the flag lets a later interaction start a fresh cutscene.
    cutsceneCoroutine = null;

    if(loadingHandle.IsValid()) {
      Addressables.ReleaseInstance(loadingHandle);
    }
  }

  void OnDestroy() {
    if(loadingHandle.IsValid()) {
      Addressables.ReleaseInstance(loadingHandle);
    }
  }

  private IEnumerator Cutscene(PlayerController playerController) {
    List<PlayerController> cutsceneControllers = new List<PlayerController>() {
      playerController
    };
    // Drops the interacting player if already in another cutscene, which leaves the list empty and
    // skips everything.
    for(int i = cutsceneControllers.Count - 1; i >= 0; i--) {
      if(WorldMissionManager.Instance.IsPlayingCutscene(cutsceneControllers[i])) {
        cutsceneControllers.RemoveAt(i);
      }
    }

    if(cutsceneControllers.Count > 0) {
      {
        yield return WorldMissionManager.Instance.PlaySimpleCutscene(
          this, cutsceneControllers,
          null,
          dialog
        );
      }

      if(playerController) {
        string title = prompt_Title.GetLocalizedString();
        string desc = prompt_Desc.GetLocalizedString();
        string yesText = prompt_Yes.GetLocalizedString();
        string noText = prompt_No.GetLocalizedString();

        bool bYesClicked = false;
        bool bResponse = false;
        float time = Time.time;
        // Each button sets `bResponse`; only Yes also sets `bYesClicked`.
        playerController.GetPlayerBasedUI().GetUIPromptCanvas().ShowPrompt(
          title, desc,
          new PromptButtonAction(yesText, () => { bYesClicked = true; bResponse = true; }),
          new PromptButtonAction(noText, () => { bResponse = true; })
        );

        // Waits until an answer arrives, the controller is destroyed, or 10 seconds of game time
        // pass.
        while(playerController && !bResponse && Time.time - time < 10f) {
          yield return null;
        }

        // No, a timeout or a lost controller all hide the prompt and end the cutscene early,
        // clearing the running flag.
        if(!bYesClicked || !bResponse) {
          if(playerController) {
            playerController.GetPlayerBasedUI().GetUIPromptCanvas().HidePrompt();
          }
          cutsceneCoroutine = null;
          yield break;
        }
      }

      if(controllersRadius) {
        // From here on, the cutscene uses everyone in the radius, which may differ from the player
        // who answered.
        cutsceneControllers = controllersRadius.GetPlayerControllers();
      }

      if(!bShowMinimap) {
        foreach(PlayerController playerCC in cutsceneControllers) {
          if(playerCC && playerCC.IsLocal()) {
            playerCC.SetMinimapVisible(false);
          }
        }
      }

      if(spawnTransform && cutscenePrefab != null && cutscenePrefab.RuntimeKeyIsValid()) {
        // The result is later reparented and zeroed to the spawn point's local origin.
        loadingHandle = Addressables.InstantiateAsync(cutscenePrefab, spawnTransform, true);
        yield return loadingHandle;

        // Check if still valid after waiting
        if(loadingHandle.Status == AsyncOperationStatus.Succeeded) {
          GameObject cutsceneObject = loadingHandle.Result;
          if(cutsceneObject) {
            if(spawnTransform) {
              // All cutscene controllers have their camera focus pointed at the spawn point.
              CameraFocusLookAt cameraFocusLookAt = spawnTransform.gameObject.GetOrAddComponent<CameraFocusLookAt>();
              if(cameraFocusLookAt) {
                foreach(PlayerController pc in cutsceneControllers) {
                  if(pc) {
                    pc.SetOwnerCameraFocus(cameraFocusLookAt);
                  }
                }
              }
            }

            cutsceneObject.transform.parent = spawnTransform;
            cutsceneObject.transform.localPosition = Vector3.zero;
            cutsceneObject.transform.localRotation = Quaternion.identity;

            MissionCommonComponentCutsceneSequence cutsceneSequence = cutsceneObject.GetComponentInChildren<MissionCommonComponentCutsceneSequence>();
            if(cutsceneSequence) {
              yield return cutsceneSequence.CutsceneManual(cutsceneControllers);
            }
          }
        }
      }
    }

    // The instance is released as soon as its sequence finishes.
    if(loadingHandle.IsValid()) {
      Addressables.ReleaseInstance(loadingHandle);
    }

    // Cleared before the follow-up steps, so interaction reopens immediately.
    cutsceneCoroutine = null;

    // Minimap restore and completion variables happen only if some controller took part.
    if(cutsceneControllers.Count > 0) {
      if(!bShowMinimap) {
        foreach(PlayerController playerCC in cutsceneControllers) {
          if(playerCC && playerCC.IsLocal()) {
            playerCC.SetMinimapVisible(true);
          }
        }
      }

      if(completedVars != null) {
        foreach(MissionCommonVarSetter varSetter in completedVars) {
          varSetter.Apply();
        }
      }
    }

    if(cutscenePrefab != null && cutscenePrefab.RuntimeKeyIsValid()) {
      foreach(PlayerController pc in cutsceneControllers) {
        if(pc) {
          if(pc.GetPlayerBasedUI()) {
            // The screen is set fully faded, then `CutsceneFade` fades out after 1.5 seconds. It
            // runs on `NetworkCoroutine.Instance` rather than on this component.
            pc.GetPlayerBasedUI().GetUIEffectsCanvas().GetFadeCircleEffect().SetFadeAmount(1f);
          }
          NetworkCoroutine.Instance.StartCoroutine(CutsceneFade(pc, 1.5f, fadeOutSeconds));
        }
      }
    }

    if(transitionDoor){
      // The door receives the final controller list, which may be empty.
      transitionDoor.RequestEnter(cutsceneControllers);
    }
  }

  private IEnumerator CutsceneFade(PlayerController playerController, float waitSeconds, float fadeOutSeconds) {
    yield return new WaitForSeconds(waitSeconds);
    if(playerController.GetPlayerBasedUI()) {
      playerController.GetPlayerBasedUI().GetUIEffectsCanvas().GetFadeCircleEffect().Fade_Out(fadeOutSeconds);
    }
  }

  public bool IsPlayingCutscne() {
    return cutsceneCoroutine != null;
  }

  private bool IsAllowedToInteract(PlayerController playerController) {
    // Checked by `actionInteract`; `OnInteract` repeats the checks before starting.
    return requirements.IsRequirementsMet() && !IsPlayingCutscne();
  }
}
