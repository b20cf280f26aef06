using Rewired;
using UnityEngine;

/// <summary>
/// A UI element that belongs to one player: the one whose UI it is under.
/// </summary>
public class UIPlayerBasedElement : UIElement
{
    protected PlayerController playerController;

    protected override void Awake()
    {
        base.Awake();
        playerController = GetComponentInParent<PlayerController>();
    }

    protected Player GetRewiredPlayer()
    {
        return playerController ? playerController.GetPlayerControllerInputManager().GetRewiredPlayer() : null;
    }

    /// <summary>
    /// The player has switched to another controller (keyboard, pad…).
    /// </summary>
    protected virtual void OnLastActiveControllerChanged(ControllerType controllerType, Controller controller)
    {
    }
}
