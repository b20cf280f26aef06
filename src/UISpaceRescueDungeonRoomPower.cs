/*
 * Runs a quick-time button sequence on a per-player canvas. ShowPower resets state and arms the
 * first child glyph with a random action. Each glyph reports back through
 * OnQuickTimeButtonClicked: on success it sends the completed count to the room power and arms the
 * next glyph, and on a wrong press it sends zero and plays the failure animation. The countdown
 * starts only after the first press, and running out also fails. Once bStop is set, clicks and
 * timer updates are ignored until ShowPower runs again, and gameplay camera input stays off while
 * the canvas is shown.
 */
using System;
using System.Collections;

using UnityEngine;
using UnityEngine.UI;

using Rewired;
using Rewired.Data;

public class UISpaceRescueDungeonRoomPower : UIPlayerBasedCanvas
{
    /// <summary>
    /// Shared with the glyph class, which scans every one of these each frame so it can detect both
    /// correct and wrong presses.
    /// </summary>
    public static string[] Action_Quicktime_Events = {
        "Quicktime_Event_01",
        "Quicktime_Event_02",
        "Quicktime_Event_03",
        "Quicktime_Event_04",
    };

    [SerializeField]
    Slider timerSlider;
    [SerializeField]
    Animation powerOnAnim;
    [SerializeField]
    AnimationClip powerOnClip;
    [SerializeField]
    AnimationClip failureClip;

    /// <summary>
    /// Collected once in Awake from child objects; the array order is the order in which the
    /// sequence advances.
    /// </summary>
    UISpaceRescueDungeonRoomPowerGlyph[] buttonGlyphs;
    SpaceRescueDungeonRoomPower roomPower;

    /// <summary>
    /// Kept so Update can express the remaining time as a fraction of the starting time.
    /// </summary>
    float startTimerSeconds;
    float timerSeconds;
    /// <summary>
    /// Holds the countdown back until the player has pressed a first button.
    /// </summary>
    bool bTriggeredFirstButton;
    /// <summary>
    /// Set on success, failure or timeout; it guards both Update and the click handler.
    /// </summary>
    bool bStop;

    protected override void Awake()
    {
        base.Awake();
        buttonGlyphs = GetComponentsInChildren<UISpaceRescueDungeonRoomPowerGlyph>();
    }

    public void ShowPower(float timerSeconds, SpaceRescueDungeonRoomPower roomPower)
    {
        this.roomPower = roomPower;
        this.timerSeconds = timerSeconds;
        this.startTimerSeconds = timerSeconds;
        bTriggeredFirstButton = false;
        bStop = false;

        // With no glyphs nothing is armed, so the sequence can neither progress nor start its
        // timer.
        if (buttonGlyphs != null &&
            buttonGlyphs.Length > 0)
        {
            buttonGlyphs[0].SetGlypthActionId(
                GetRandomQuickTimeActionName(),
                OnQuickTimeButtonClicked);
        }

        Show();
    }

    /// <summary>
    /// The glyph is located by its position in buttonGlyphs; a glyph not in the array is ignored.
    /// </summary>
    private void OnQuickTimeButtonClicked(UISpaceRescueDungeonRoomPowerGlyph glyph, bool bSuccess)
    {
        if (bStop)
        {
            return;
        }

        bTriggeredFirstButton = true;

        int index = Array.IndexOf(buttonGlyphs, glyph);
        if (index >= 0)
        {
            if (bSuccess)
            {
                // After the increment, index is the count of completed glyphs: with 3 glyphs,
                // success on glyph 0 sends 1, and success on glyph 2 sends 3, which equals Length
                // and ends the sequence.
                index++;

                if (roomPower)
                {
                    // + 1 because more means # of glyphs we have slid.
                    roomPower.ClientSetPulled((byte)index, GetPlayerController());
                }

                if (index >= buttonGlyphs.Length)
                {
                    // next.
                    bStop = true;
                    StartCoroutine(SuccessAnimation());
                }
                else
                {
                    buttonGlyphs[index].SetGlypthActionId(
                        GetRandomQuickTimeActionName(),
                        OnQuickTimeButtonClicked);
                }

            }
            else
            {
                // Any wrong press ends the attempt at once, with zero sent as the pulled count.
                bStop = true;

                if (roomPower)
                {
                    // Told we've failed to the room power.
                    roomPower.ClientSetPulled(0, GetPlayerController());
                }

                StartCoroutine(FailureAnimation());
            }
        }
    }

    /// <summary>
    /// Waits for the failure clip to finish when both the animation and the clip are set; otherwise
    /// it reports failure immediately.
    /// </summary>
    IEnumerator FailureAnimation()
    {
        if (powerOnAnim && failureClip)
        {
            powerOnAnim.Play(failureClip.name);
            yield return new WaitUntil(() => !powerOnAnim.isPlaying);
        }

        if (roomPower)
        {
            roomPower.ClientFailed(GetPlayerController());
        }
    }

    /// <summary>
    /// Waits for the power-on clip to finish when both the animation and the clip are set;
    /// otherwise it reports completion immediately.
    /// </summary>
    IEnumerator SuccessAnimation()
    {
        if (powerOnAnim && powerOnClip)
        {
            powerOnAnim.Play(powerOnClip.name);
            yield return new WaitUntil(() => !powerOnAnim.isPlaying);
        }

        if (roomPower)
        {
            roomPower.ClientCompleted(GetPlayerController());
        }
    }

    /// <summary>
    /// The countdown runs only between the first press and the moment bStop is set.
    /// </summary>
    private void Update()
    {
        if (bStop)
        {
            return;
        }

        if (bTriggeredFirstButton)
        {
            timerSeconds -= Time.deltaTime;
            if (timerSlider)
            {
                // Example: starting at 10 s with 2.5 s left gives 0.25, so the slider shows 0.75
                // elapsed; the clamp keeps the value in 0..1 once the time goes negative.
                float elapsedSeconds = timerSeconds / startTimerSeconds;
                elapsedSeconds = 1.0f - Mathf.Clamp01(elapsedSeconds);
                timerSlider.value = elapsedSeconds;
            }

            // A timeout takes the same failure animation path as a wrong press, but it sends no
            // ClientSetPulled(0) first.
            if (timerSeconds <= 0.0f)
            {
                bStop = true;
                StartCoroutine(FailureAnimation());
            }
        }
    }

    #region UIPlayerBasedElement

    /// <summary>
    /// Paired with Hide so gameplay camera input is off only while the prompt is visible.
    /// </summary>
    public override void Show()
    {
        base.Show();
        SetGameplayCameraInputEnabled(false);
    }

    public override void Hide()
    {
        base.Hide();
        SetGameplayCameraInputEnabled(true);
    }

    #endregion

    #region Button Sequence

    private string GetRandomQuickTimeActionName()
    {
        // Integer Range excludes its maximum, so every index from 0 to Length-1 can be picked, and
        // consecutive glyphs may get the same action.
        int index = UnityEngine.Random.Range(0, Action_Quicktime_Events.Length);
        return Action_Quicktime_Events[index];
    }

    #endregion
}
