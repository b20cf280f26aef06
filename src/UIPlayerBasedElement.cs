using Rewired;
using UnityEngine;

/// <summary>
/// A UI element that belongs to one player: the player whose UI it is put under.
/// </summary>
public class UIPlayerBasedElement : UIElement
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

    public virtual void Show()
    {
        gameObject.SetActive(true);
    }

    public virtual void Hide()
    {
        gameObject.SetActive(false);
    }

    /// <summary>
    /// The Rewired player of the player this belongs to, or null.
    /// </summary>
    protected Player GetRewiredPlayer()
    {
        PlayerControllerInputManager inputManager = playerController ? playerController.GetPlayerControllerInputManager() : null;
        return inputManager ? inputManager.GetRewiredPlayer() : null;
    }

    protected virtual void OnLastActiveControllerChanged(ControllerType controllerType, Controller controller)
    {
    }
}
