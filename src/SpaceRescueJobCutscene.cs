using System.Collections;
using System.Collections.Generic;
using FMODUnity;
using UnityEngine;

/// <summary>
/// Plays the intro for local players. It fades to black, runs a callback while the screen is black,
/// fades back, and then releases everyone.
/// </summary>
class SpaceRescueJobCutscene : MonoBehaviour
{
    private const float FadeDuration = 1;
    
    [SerializeField]
    [EventRef]
    private string cutsceneSound = "event:/Objects_Space/SpaceRescueJob/Objects_2D_Space_SpaceRescue_IntroCutscene";
    [SerializeField]
    private Animation animation;
    [SerializeField]
    private AnimationClip clip;
    [SerializeField]
    private CameraFocusTransition cameraFocus;
    [SerializeField]
    private PlayerVisibilityRenderer visibilityRenderer;
    
    private List<PlayerController> controllersInCutscene = new List<PlayerController>();

    /// <summary>
    /// Inserts to cutscene. Make sure to call Show before hide.
    /// </summary>
    /// <param name="controller"></param>
    public void Show(PlayerController controller)
    {
        // Only local controllers take part. A repeated Show for the same controller is ignored, so
        // the cutscene is not started twice.
        if (!controller || !controller.IsLocal())
        {
            return;
        }

        if (controllersInCutscene.Contains(controller))
        {
            return;
        }

        if (visibilityRenderer) visibilityRenderer.Show(controller);
        
        controllersInCutscene.Add(controller);
        UnitySingleton<WorldMissionManager>.Instance.StartCutscene(this, controller, false, false);
        if (cameraFocus) controller.SetOwnerCameraFocus(cameraFocus, true);
    }
    
    /// <summary>
    /// Removes from cutscene. Make sure to call Hide after show.
    /// </summary>
    /// <param name="controller"></param>
    public void Hide(PlayerController controller)
    {
        if (!controller || !controller.IsLocal())
        {
            return;
        }

        // Hide for a controller not in the cutscene does nothing, so calling it twice is harmless.
        if (!controllersInCutscene.Contains(controller))
        {
            return;
        }
        
        if (visibilityRenderer)
        {
            visibilityRenderer.Hide(controller);
        }

        controllersInCutscene.Remove(controller);
        // Manager cleanup is skipped when no instance exists.
        if (UnitySingleton<WorldMissionManager>.InstanceExists)
        {
            UnitySingleton<WorldMissionManager>.GetRawInstance().ClearPreviousCamera(controller);
            UnitySingleton<WorldMissionManager>.GetRawInstance().StopCutscene(this, controller, false);
        }
        
        if (controller)
        {
            controller.SetOwnerCameraFocusPlayer();
            if (controller.GetPlayerBasedUI())
            {
                // Clears the fade so a player removed mid-fade does not stay on a dark screen.
                controller.GetPlayerBasedUI().GetUIEffectsCanvas().GetFadeCircleEffect().SetFadeAmount(0);
            }
        }
    }
    
    // Cutscene
    public IEnumerator SimulateCutscene(System.Action teleportCallback)
    {
        if (cameraFocus)
        {
            // Wait for focus before starting
            yield return new WaitForSeconds(cameraFocus.GetDuration());
        }
        
        // Start animation
        if (animation && clip)
        {
            animation.Play(clip.name);
            // Force to first frame so we don't get a partial state
            animation.Sample();
        }
        
        // Play sound
        if (controllersInCutscene != null && controllersInCutscene.Count > 0 && !string.IsNullOrEmpty(cutsceneSound))
        {
            RuntimeManager.PlayOneShot(cutsceneSound);
        }

        // Wait for animation
        while (animation && animation.isPlaying)
        {
            yield return null;
        }
        
        // Fade out
        foreach (PlayerController controller in controllersInCutscene)
        {
            if (controller && controller.GetPlayerBasedUI())
            {
                controller.GetPlayerBasedUI().GetUIEffectsCanvas().GetFadeCircleEffect().Fade_In(FadeDuration, Color.black);
            }
        }
        
        // Wait for callback timing to be reached, in this case teleport
        yield return new WaitForSeconds(FadeDuration);

        // Callback such as teleportation
        teleportCallback?.Invoke();
        
        // Timing to look at player and show jetpack particles
        yield return new WaitForSeconds(0.8f);
        
        // Fade in
        foreach (PlayerController controller in controllersInCutscene)
        {
            if (controller && controller.GetPlayerBasedUI())
            {
                controller.GetPlayerBasedUI().GetUIEffectsCanvas().GetFadeCircleEffect().Fade_Out(FadeDuration);
            }
        }
        
        // Wait for fade to be over
        yield return new WaitForSeconds(FadeDuration);

        // Iterates backwards because Hide removes the controller from this list.
        for (int i = controllersInCutscene.Count - 1 ; i >= 0 ; i--)
        {
            Hide(controllersInCutscene[i]); // Callbacks here should set control free, etc
        }
    }
}
