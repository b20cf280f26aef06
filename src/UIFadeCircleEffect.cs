using UnityEngine;

/// <summary>
/// A circle that closes over a player's screen: a fade amount of 1 covers it, 0 leaves it clear.
/// Fading in covers it in a colour over some seconds, fading out clears it.
/// </summary>
public class UIFadeCircleEffect : MonoBehaviour
{
    private float fadeAmount;
    private float targetFadeAmount;
    private float fadeSpeed;
    private Color fadeColor = Color.black;

    public void SetFadeAmount(float fadeAmount)
    {
        this.fadeAmount = targetFadeAmount = Mathf.Clamp01(fadeAmount);
    }

    public void Fade_In(float seconds, Color color)
    {
        fadeColor = color;
        FadeTo(1f, seconds);
    }

    public void Fade_Out(float seconds)
    {
        FadeTo(0f, seconds);
    }

    private void FadeTo(float target, float seconds)
    {
        targetFadeAmount = target;
        if (seconds <= 0f)
        {
            fadeAmount = target;
            return;
        }

        fadeSpeed = 1f / seconds;
    }

    private void Update()
    {
        fadeAmount = Mathf.MoveTowards(fadeAmount, targetFadeAmount, fadeSpeed * Time.deltaTime);
    }
}
