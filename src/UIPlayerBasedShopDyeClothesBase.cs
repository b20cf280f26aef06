/*
 * Base for dye shop screens. While enabled, it subscribes to the player's controller changes. Each
 * LateUpdate it polls the player's UI_LB and UI_RB buttons to fire the registered callbacks. It
 * also gives subclasses helpers for the cursor, gameplay input and UI selection. The player comes
 * from the controller that UIPlayerBasedCanvas.Awake found, and it is looked up afresh each frame.
 */
using System;
using Rewired;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// A dye shop's screen on a player's UI, shown over a preview of the player's character. While it
/// is up it takes the player's UI input (cursor shown, gameplay input off), passes their LB and RB
/// presses to its callbacks and follows the controller they use. OnApplyDye saves what was dyed.
/// </summary>
public abstract class UIPlayerBasedShopDyeClothesBase : UIPlayerBasedCanvas
{
    private const string LBAction = "UI_LB";

    private const string RBAction = "UI_RB";

    private Action onLBPressed;

    private Action onRBPressed;

    /// <summary>
    /// This is the player the delegate was added to. It is kept so that OnDisable removes the
    /// delegate from that same player even if the assigned controller has changed since.
    /// </summary>
    private Player controllerChangedPlayer;

    public abstract void OnApplyDye();

    public abstract void Show(DyeShop dyeShop, CharacterUIRenderer characterUIRenderer);

    protected virtual void OnLastActiveControllerChanged(Controller controller)
    {
    }

    private void OnEnable()
    {
        // OnEnable runs after this component's Awake, so the controller found in the parents is
        // already assigned here.
        controllerChangedPlayer = GetRewiredPlayer();
        if (controllerChangedPlayer != null)
        {
            controllerChangedPlayer.controllers.AddLastActiveControllerChangedDelegate(OnLastActiveControllerChanged);
        }
    }

    private void OnDisable()
    {
        if (controllerChangedPlayer != null)
        {
            controllerChangedPlayer.controllers.RemoveLastActiveControllerChangedDelegate(OnLastActiveControllerChanged);
            controllerChangedPlayer = null;
        }
    }

    private void OnLastActiveControllerChanged(Player player, Controller controller)
    {
        OnLastActiveControllerChanged(controller);
    }

    private void LateUpdate()
    {
        Player player = GetRewiredPlayer();
        if (player == null)
        {
            return;
        }

        // GetButtonDown is true only in the frame the button went down, so one press fires the
        // callbacks once; with no callbacks added, nothing happens.
        if (player.GetButtonDown(LBAction))
        {
            onLBPressed?.Invoke();
        }

        if (player.GetButtonDown(RBAction))
        {
            onRBPressed?.Invoke();
        }
    }

    protected void AddLBPressedCallback(Action callback)
    {
        onLBPressed += callback;
    }

    protected void RemoveLBPressedCallback(Action callback)
    {
        onLBPressed -= callback;
    }

    protected void AddRBPressedCallback(Action callback)
    {
        onRBPressed += callback;
    }

    protected void RemoveRBPressedCallback(Action callback)
    {
        onRBPressed -= callback;
    }

    protected void SetCursorVisible(bool visible)
    {
        Cursor.visible = visible;
        // A visible cursor is also unlocked; a hidden cursor is locked to the centre of the view.
        Cursor.lockState = visible ? CursorLockMode.None : CursorLockMode.Locked;
    }

    protected void SetGameplayInputEnabled(bool enabled)
    {
        PlayerControllerInputManager inputManager = playerController ? playerController.GetPlayerControllerInputManager() : null;
        if (!inputManager)
        {
            return;
        }

        if (enabled)
        {
            inputManager.EnableGameplayInput(this);
        }
        else
        {
            // This component is passed as the handle, and the same one goes to
            // EnableGameplayInput.
            inputManager.DisableGameplayInput(this, true);
        }
    }

    protected void SetSelected(GameObject selected)
    {
        // With no current EventSystem, the selection is skipped.
        if (EventSystem.current)
        {
            EventSystem.current.SetSelectedGameObject(selected);
        }
    }
}
