/*
 * Finds the owning PlayerController in the parents on Awake and subscribes to that player's
 * Rewired last-active-controller changes, unsubscribing on destroy. Each change reaches subclasses
 * through the protected overload as the controller's type plus the controller itself.
 */
using Rewired;
using UnityEngine;

/// <summary>
/// A UI element that belongs to one player: it follows which of their controllers was used last.
/// </summary>
public class UIPlayerBasedElement : UIElement
{
    protected PlayerController playerController;

    protected override void Awake()
    {
        base.Awake();
        // This is set before GetRewiredPlayer runs because that call returns null when no
        // controller is in the parents, and then nothing is subscribed.
        playerController = GetComponentInParent<PlayerController>();
        Player player = GetRewiredPlayer();
        if (player != null)
        {
            player.controllers.AddLastActiveControllerChangedDelegate(OnLastActiveControllerChanged);
        }
    }

    protected virtual void OnDestroy()
    {
        Player player = GetRewiredPlayer();
        if (player != null)
        {
            player.controllers.RemoveLastActiveControllerChangedDelegate(OnLastActiveControllerChanged);
        }
    }

    public Player GetRewiredPlayer()
    {
        return playerController ? playerController.GetPlayerControllerInputManager().GetRewiredPlayer() : null;
    }

    private void OnLastActiveControllerChanged(Player player, Controller controller)
    {
        OnLastActiveControllerChanged(controller.type, controller);
    }

    protected virtual void OnLastActiveControllerChanged(ControllerType controllerType, Controller controller)
    {
    }
}
