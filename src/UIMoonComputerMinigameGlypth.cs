/*
 * Shows one input glyph for the minigame and reports the next quick-time press to whoever armed
 * it. SetGlypthActionId arms the glyph with an action and a callback and shows its image. Refresh
 * picks the sprite for that action from the player's current controller, and runs again whenever
 * the controller changes. Update polls every quick-time action and, on the first press, calls the
 * callback with true if the press matched the armed action and false otherwise.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UIMoonComputerMinigameGlypth : UIPlayerBasedElement
{
    [SerializeField] Image glyphImage;
    [SerializeField] new Animation animation;
    [SerializeField] new AnimationClip pressedClip;

    string actionName;
    Action<UIMoonComputerMinigameGlypth, bool> onComplete;
    /// <summary>
    /// Holds Time.time at the moment of arming, not an elapsed time; Update measures against it.
    /// </summary>
    float timeSinceActivated;

    protected override void Awake()
    {
        base.Awake();

        // Hidden until armed, so glyphs that have not been armed show nothing.
        if (glyphImage)
            glyphImage.gameObject.SetActive(false);
    }

    internal void SetGlypthActionId(string actionName, Action<UIMoonComputerMinigameGlypth, bool> onComplete)
    {
        this.actionName = actionName;
        this.onComplete = onComplete;
        this.timeSinceActivated = Time.time;

        if (glyphImage)
            glyphImage.gameObject.SetActive(true);

        Refresh();
    }

    protected override void OnLastActiveControllerChanged(Rewired.ControllerType controllerType, Rewired.Controller controller)
    {
        base.OnLastActiveControllerChanged(controllerType, controller);

        Refresh();
    }

    void Refresh()
    {
        if (!string.IsNullOrEmpty(actionName))
        {
            Rewired.Player rewiredPlayer = GetRewiredPlayer();
            if (rewiredPlayer != null)
            {
                if (glyphImage)
                {
                    glyphImage.sprite = InputGlyphs.GetGlyph(rewiredPlayer, actionName);
                }
            }
        }
    }

    void Update()
    {
        // The 0.1 s wait matters because the previous glyph's callback arms this one inside the
        // same frame, while GetButtonDown is still true for the press that just completed it;
        // without the wait, that press would count again here.
        if (onComplete != null && playerController && (Time.time - timeSinceActivated > 0.1f))
        {
            // Input only works once gameplay input has opened up again after being disabled.
            PlayerControllerInputManager controllerInputManager = playerController.GetPlayerControllerInputManager();
            if (controllerInputManager && controllerInputManager.IsGameplayInputEnabled())
            {
                Rewired.Player player = GetRewiredPlayer();
                if (player != null)
                {
                    for (int i = 0; i < UIMoonComputerMinigame.Action_Quicktime_Events.Length; i++)
                    {
                        string qteActionName = UIMoonComputerMinigame.Action_Quicktime_Events[i];
                        if (player.GetButtonDown(qteActionName))
                        {
                            if (animation && pressedClip)
                            {
                                animation.Play(pressedClip.name);
                            }

                            Action<UIMoonComputerMinigameGlypth, bool> callback = onComplete;
                            // Cleared before the call so each arming reports only once; any other
                            // buttons down in the same frame are still looped over, but they only
                            // replay the pressed clip.
                            onComplete = null;

                            if (actionName == qteActionName)
                            {
                                if (callback is not null)
                                    callback(this, true);
                            }
                            else
                            {
                                if (callback is not null)
                                    callback(this, false);
                            }
                        }
                    }
                }
            }
        }
    }
}
