using Rewired;
using UnityEngine;

/// <summary>
/// A canvas that belongs to one player: the one whose UI it is under.
/// </summary>
public class UIPlayerBasedCanvas : UIElement
{
    protected PlayerController playerController;

    protected override void Awake()
    {
        base.Awake();
        AssignPlayerController(GetComponentInParent<PlayerController>());
    }

    public virtual void AssignPlayerController(PlayerController playerController)
    {
        this.playerController = playerController;
    }

    public Player GetRewiredPlayer()
    {
        return playerController ? playerController.GetPlayerControllerInputManager().GetRewiredPlayer() : null;
    }

    public ControllerType GetActiveControllerType()
    {
        Player player = GetRewiredPlayer();
        return player != null ? player.controllers.GetLastActiveController().type : ControllerType.Keyboard;
    }
}
