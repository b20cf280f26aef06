using Rewired;
using UnityEngine;

/// <summary>
/// A canvas that belongs to one player: the one whose UI it was put on.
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

    public PlayerController GetPlayerController()
    {
        return playerController;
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

    /// <summary>
    /// Whether the player's look input turns their camera while this canvas is up.
    /// </summary>
    public void SetGameplayCameraInputEnabled(bool bEnabled)
    {
        GameplayCamera gameplayCamera = playerController ? playerController.GetGameplayCamera() : null;
        if (gameplayCamera)
        {
            gameplayCamera.SetInputEnabled(bEnabled);
        }
    }
}
