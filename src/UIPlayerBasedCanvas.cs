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
        playerController = GetComponentInParent<PlayerController>();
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

    public PlayerController GetPlayerController()
    {
        return playerController;
    }

    /// <summary>
    /// Turns the player's camera look on or off while this canvas wants it.
    /// </summary>
    protected void SetGameplayCameraInputEnabled(bool bEnabled)
    {
        if (playerController)
        {
            playerController.GetPlayerControllerInputManager().SetGameplayCameraInputEnabled(this, bEnabled);
        }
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
