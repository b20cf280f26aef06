/*
 * Runs a quick-time sequence on the child glyphs: ShowPower arms the first glyph with a random
 * action, and each glyph reports back through OnQuickTimeButtonClicked, which arms the next glyph
 * or ends the run. A countdown starts with the first press and is drawn on the slider from Update.
 * A wrong press, or the countdown running out, plays the failure clip and then reports failure to
 * the computer. Clearing the last glyph plays the power-on clip and reports completion.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class UIMoonComputerMinigame : UIPlayerBasedCanvas
{
    /// <summary>
    /// The glyphs poll all of these actions each frame, so a press of any of them counts, whether
    /// it is right or wrong.
    /// </summary>
    public static string[] Action_Quicktime_Events = { "Quicktime_Event_01", "Quicktime_Event_02", "Quicktime_Event_03", "Quicktime_Event_04" };

    [SerializeField] Slider timerSlider;
    [SerializeField] Animation powerOnAnim;
    [SerializeField] new AnimationClip powerOnClip;
    [SerializeField] new AnimationClip failureClip;

    /// <summary>
    /// Filled once in Awake in hierarchy order, which is also the order in which the glyphs are
    /// armed.
    /// </summary>
    UIMoonComputerMinigameGlypth[] buttonGlyphs;

    MissionToTheMoonComputerMinigame computer;
    float startTimerSeconds;
    float timerSeconds;
    bool bTriggeredFirstButton;
    /// <summary>
    /// Once set, later callbacks and Update do nothing, so only one end animation and one report to
    /// the computer can start.
    /// </summary>
    bool bStop;
    protected override void Awake()
    {
        base.Awake();

        buttonGlyphs = GetComponentsInChildren<UIMoonComputerMinigameGlypth>();
    }

    public void ShowPower(float timerSeconds, MissionToTheMoonComputerMinigame computer)
    {
        this.computer = computer;
        this.timerSeconds = timerSeconds;
        this.startTimerSeconds = timerSeconds;

        if (buttonGlyphs != null && buttonGlyphs.Length > 0)
        {
            // We only need the first one from the start, the others are shown as we progress.
            buttonGlyphs[0].SetGlypthActionId(GetRandomQuickTimeActionName(), OnQuickTimeButtonClicked);
        }

        Show();
    }

    void OnQuickTimeButtonClicked(UIMoonComputerMinigameGlypth glyph, bool bSuccess)
    {
        if (bStop) return;

        bTriggeredFirstButton = true;

        // A glyph not in the array gives -1, and its callback is ignored.
        int index = System.Array.IndexOf(buttonGlyphs, glyph);
        if (index >= 0)
        {
            if (bSuccess)
            {

                // With three glyphs, a success on index 2 gives 3, which equals Length, so the run
                // succeeds.
                if (++index < buttonGlyphs.Length)
                {
                    // Progress one button.
                    buttonGlyphs[index].SetGlypthActionId(GetRandomQuickTimeActionName(), OnQuickTimeButtonClicked);
                }
                else
                {
                    // Success.
                    bStop = true;
                    StartCoroutine(SuccessAnimation());
                }
            }
            else
            {
                bStop = true;
                StartCoroutine(FailureAnimation());
            }
        }
    }

    IEnumerator FailureAnimation()
    {
        if (powerOnAnim && failureClip)
        {
            powerOnAnim.Play(failureClip.name);
            // Waits for the clip to finish; with no animation or clip set, the report happens at
            // once.
            yield return new WaitUntil(() => { return !powerOnAnim.isPlaying; });
        }

        if (computer)
        {
            computer.ClientFailed(GetPlayerController());
        }
    }

    IEnumerator SuccessAnimation()
    {
        if (powerOnAnim && powerOnClip)
        {
            powerOnAnim.Play(powerOnClip.name);
            yield return new WaitUntil(() => { return !powerOnAnim.isPlaying; });
        }

        if (computer)
        {
            computer.ClientCompleted(GetPlayerController());
        }
    }

    void Update()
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
                // Countdown, so invert the value.
                float timerPercent = timerSeconds / startTimerSeconds;
                timerPercent = 1f - Mathf.Clamp01(timerPercent);
                timerSlider.value = timerPercent;
            }

            if (timerSeconds <= 0f)
            {
                bStop = true;
                StartCoroutine(FailureAnimation());
            }
        }
    }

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

    string GetRandomQuickTimeActionName()
    {
        // Unity's integer Random.Range excludes its upper bound, so r runs from 0 to 3.
        int r = Random.Range(0, UIMoonComputerMinigame.Action_Quicktime_Events.Length);
        return Action_Quicktime_Events[r];
    }

}
