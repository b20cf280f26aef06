using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Base of the game's UI components.
/// </summary>
public class UIElement : MonoBehaviour
{
    /// <summary>
    /// Raised each time ForceHide puts the element away.
    /// </summary>
    public event Action onForceHide;

    protected virtual void Awake()
    {
    }

    protected virtual void OnDisable()
    {
    }

    public virtual void Show()
    {
        gameObject.SetActive(true);
    }

    public virtual void Hide()
    {
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Hides now (an element may animate its way out) and puts the element away with ForceHide
    /// once seconds have passed.
    /// </summary>
    public void Hide(float seconds)
    {
        Hide();
        if (isActiveAndEnabled)
        {
            StartCoroutine(ForceHideAfter(seconds));
        }
    }

    private IEnumerator ForceHideAfter(float seconds)
    {
        yield return new WaitForSeconds(seconds);
        ForceHide();
    }

    /// <summary>
    /// Puts the element away at once, with no way out.
    /// </summary>
    public void ForceHide()
    {
        gameObject.SetActive(false);
        onForceHide?.Invoke();
    }
}
