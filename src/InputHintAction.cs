using Rewired;

/// <summary>
/// Run each frame for a shown input hint, with the player's input to check its action.
/// </summary>
public delegate void InputHintAction(InputHintData hintData, Player player);
