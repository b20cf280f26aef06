/*
 * Shows one button prompt in the quick-time sequence. SetGlypthActionId stores the expected action
 * and a one-shot callback, shows the glyph image and sets its sprite for the player's current
 * controller. Update waits 0.1 s after arming, then watches every quick-time action. On the first
 * press of any of them it clears the callback and reports whether the pressed action matched the
 * expected one.
 */
using System;

using UnityEngine;
using UnityEngine.UI;

using Rewired;

public class UISpaceRescueDungeonRoomPowerGlyph : UIPlayerBasedElement
{
    [SerializeField]
    Image glyphImage;
    [SerializeField]
    Animation animation;
    [SerializeField]
    AnimationClip pressedClip;

    string actionName;
    /// <summary>
    /// Set when the glyph is armed and cleared before the call, so each arming reports at most
    /// once.
    /// </summary>
    Action<UISpaceRescueDungeonRoomPowerGlyph, bool> onComplete;
    /// <summary>
    /// Holds the Time.time of arming, which Update subtracts from the current time.
    /// </summary>
    float timeSinceActivated;

    protected override void Awake()
    {
        base.Awake();
        // The image stays hidden until the glyph is first armed.
        if (glyphImage)
        {
            glyphImage.gameObject.SetActive(false);
        }
    }

    internal void SetGlypthActionId(string actionName, Action<UISpaceRescueDungeonRoomPowerGlyph, bool> onComplete)
    {
        this.actionName = actionName;
        this.onComplete = onComplete;
        timeSinceActivated = Time.time;

        if (glyphImage)
        {
            glyphImage.gameObject.SetActive(true);
        }

        Refresh();
    }

    #region PlayerBasedUIManagerElement

    /// <summary>
    /// Re-fetches the sprite when the player switches controllers, so the prompt matches the device
    /// in use.
    /// </summary>
    protected override void OnLastActiveControllerChanged(ControllerType controllerType, Controller controller)
    {
        base.OnLastActiveControllerChanged(controllerType, controller);
        Refresh();
    }

    private void Refresh()
    {
        // There is nothing to show until an action has been assigned.
        if (!string.IsNullOrEmpty(actionName))
        {
            Player player = GetRewiredPlayer();
            if (player != null)
            {
                if (glyphImage)
                {
                    glyphImage.sprite = InputGlyphs.GetGlyph(player, actionName);
                }
            }
        }
    }

    #endregion

    #region Mono

    /// <summary>
    /// The 0.1 s delay keeps a button press from the same frame that armed this glyph from being
    /// read as its answer.
    /// </summary>
    private void Update()
    {
            // Check whether the button gets pressed.
        if (onComplete != null &&
            playerController &&
            (Time.time - timeSinceActivated) > 0.1f)
        {
            PlayerControllerInputManager playerControllerInputManager = playerController.GetPlayerControllerInputManager();

            // No presses count while gameplay input is off for this player.
            if (playerControllerInputManager &&
                playerControllerInputManager.IsGameplayInputEnabled())
            {
                Player player = GetRewiredPlayer();

                if (player != null)
                {
                    // Checks all quick-time actions, not only the expected one, so a wrong button
                    // is reported as a failure.
                    foreach (string actionEvent in UISpaceRescueDungeonRoomPower.Action_Quicktime_Events)
                    {
                        if (player.GetButtonDown(actionEvent))
                        {
                            if (animation && pressedClip)
                            {
                                animation.Play(pressedClip.name);
                            }
                            // Cleared before invoking, so further matching actions in this loop or
                            // in later frames invoke nothing.
                            Action<UISpaceRescueDungeonRoomPowerGlyph, bool> localOnComplete = onComplete;
                            onComplete = null;

                            if (this.actionName == actionEvent)
                            {
                                localOnComplete?.Invoke(this, true);
                            }
                            else
                            {
                                localOnComplete?.Invoke(this, false);
                            }
                        }
                    }
                }
            }
        }
    }

    #endregion
}
