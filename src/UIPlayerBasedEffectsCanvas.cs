/*
 * Makes the fade circle effect as a child of this canvas on first request and hands back that same
 * one afterwards; Unity's null check makes a destroyed one again.
 */
using UnityEngine;

/// <summary>
/// A player's screen effects.
/// </summary>
public class UIPlayerBasedEffectsCanvas : MonoBehaviour
{
    private UIFadeCircleEffect fadeCircleEffect;

    public UIFadeCircleEffect GetFadeCircleEffect()
    {
        if (!fadeCircleEffect)
        {
            GameObject effect = new GameObject("FadeCircleEffect");
            effect.transform.SetParent(transform, false);
            fadeCircleEffect = effect.AddComponent<UIFadeCircleEffect>();
        }

        return fadeCircleEffect;
    }
}
