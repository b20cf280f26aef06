using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The input hints a local player is shown. Each frame every hint's action runs with the
/// player's input, so it can react to its button.
/// </summary>
public class PlayerControllerInputHint : MonoBehaviour
{
    private readonly List<InputHintData> hints = new List<InputHintData>();

    /// <summary>
    /// Shows a hint, or replaces the one owner has for the same action.
    /// </summary>
    public void AddHint(object owner, string actionName, string text, InputHintAction action)
    {
        RemoveHint(owner, actionName);
        hints.Add(new InputHintData { owner = owner, actionName = actionName, text = text, action = action });
    }

    public void RemoveHint(object owner, string actionName)
    {
        hints.RemoveAll(hint => hint.owner == owner && hint.actionName == actionName);
    }

    private void Update()
    {
        PlayerControllerInputManager inputManager = GetComponent<PlayerControllerInputManager>();
        Rewired.Player player = inputManager ? inputManager.GetRewiredPlayer() : null;
        if (player == null)
        {
            return;
        }

        // An action may add or remove hints.
        foreach (InputHintData hint in hints.ToArray())
        {
            if (hints.Contains(hint))
            {
                hint.action?.Invoke(hint, player);
            }
        }
    }
}
