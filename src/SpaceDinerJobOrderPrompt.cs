/*
 * Shows an order's remaining time as an image fill and pulses the order image toward a warning
 * color while that fraction is below 0.2. SetTimer01 starts a single looping coroutine when the
 * value enters the warning range and stops it when the value leaves. OnDisable clears the handle
 * and restores the normal color, so the next low value starts a fresh pulse.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class SpaceDinerJobOrderPrompt : PlayerVisibilityRenderer
{
    [SerializeField]
    private Image timerImage;
    [SerializeField]
    private Image orderImage;

    [SerializeField]
    private Color orderNormalColor = Color.white;

    [SerializeField]
    private Color orderWarnColor = Color.red;

    [SerializeField]
    private float orderWarnAnimationSpeed = 1f;

    private Coroutine warningCoroutine;

    protected override void OnDisable()
    {
        base.OnDisable();

        warningCoroutine = null;
        orderImage.color = orderNormalColor;
    }

    public void SetTimer01(float value)
    {
        timerImage.fillAmount = value;
        // Example: 0.15 starts the pulse and 0.25 stops it, while fillAmount follows the value
        // either way.
        if (value < 0.2f)
        {
            // SetTimer01 is called repeatedly, so the handle check keeps one coroutine running
            // instead of one per call.
            if (warningCoroutine == null)
            {
                warningCoroutine = StartCoroutine(WarningUpdate());
            }
        }
        else
        {
            if (warningCoroutine != null)
            {
                StopCoroutine(warningCoroutine);
                warningCoroutine = null;
            }
        }
    }

    private IEnumerator WarningUpdate()
    {
        float time = 0;
        while (true)
        {
            yield return null;

            time += Time.deltaTime;
            // Sine maps to -1..1, and adding 1 then halving gives a 0..1 blend. At a speed of 1,
            // one full pulse takes about 6.28 seconds.
            var colorLerp = (Mathf.Sin(time * orderWarnAnimationSpeed) + 1) / 2f;
            orderImage.color = Color.Lerp(orderNormalColor, orderWarnColor, colorLerp);
        }
    }
}
