using UnityEngine;

/// <summary>
/// A canvas that belongs to one player.
/// </summary>
public class UIPlayerBasedCanvas : UIPlayerBasedElement
{
    /// <summary>
    /// Turns the player's camera look on or off while this canvas wants it.
    /// </summary>
    protected void SetGameplayCameraInputEnabled(bool bEnabled)
    {
        PlayerControllerInputManager inputManager = playerController ? playerController.GetPlayerControllerInputManager() : null;
        if (inputManager)
        {
            inputManager.SetGameplayCameraInputEnabled(this, bEnabled);
        }
    }
}
