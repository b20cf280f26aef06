/*
 * Records which of a set of buttons have been pressed and raises onSystemComplete once, on the
 * press that completes the set; repeat presses are ignored.
 */
using System;
using UnityEngine;

/// <summary>
/// A bundle of buttons that is complete once every one of them has been pressed.
/// </summary>
public class BundleButtonSystem : MonoBehaviour
{
    public event Action<BundleButtonSystem> onSystemComplete;

    [SerializeField] private StandButton[] buttons;

    private bool[] pressed;

    private void Awake()
    {
        pressed = new bool[buttons.Length];
        for (int i = 0; i < buttons.Length; i++)
        {
            // A per-iteration copy, so each listener keeps its own index.
            int index = i;
            if (buttons[i])
                buttons[i].onButtonPressed.AddListener(() => OnButtonPressed(index));
        }
    }

    private void OnButtonPressed(int index)
    {
        if (pressed[index])
            return;

        pressed[index] = true;
        if (IsSystemComplete())
            onSystemComplete?.Invoke(this);
    }

    public bool IsSystemComplete()
    {
        // False before Awake; an empty array counts as complete.
        return pressed != null && Array.TrueForAll(pressed, x => x);
    }
}
