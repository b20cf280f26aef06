using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A player's interactions: the enter/exit action they are in, the notifications shown to them,
/// and the handles holding their interact input or action interactions off.
/// </summary>
public class PlayerControllerInteractor : MonoBehaviour
{
    private ActionEnterExitInteract enteredAction;
    private readonly Dictionary<object, string> notifications = new Dictionary<object, string>();
    private readonly HashSet<object> interactorInputLocks = new HashSet<object>();
    private readonly HashSet<object> actionInteractLocks = new HashSet<object>();

    public bool HasEnteredAction()
    {
        return enteredAction;
    }

    public ActionEnterExitInteract GetEnteredAction()
    {
        return enteredAction;
    }

    /// <summary>
    /// The action the player has entered (null when they leave it).
    /// </summary>
    public void SetEnteredAction(ActionEnterExitInteract action)
    {
        enteredAction = action;
    }

    public void ShowInteractNotification(object owner, Sprite icon, string text, bool bShowInteractButton)
    {
        notifications[owner] = text;
    }

    public void HideInteractNotification(object owner)
    {
        notifications.Remove(owner);
    }

    public void SetInteratorInputEnabled(object handle, bool isEnabled)
    {
        SetLocked(interactorInputLocks, handle, !isEnabled);
    }

    public void SetActionInteractEnabled(object handle, bool bEnabled)
    {
        SetLocked(actionInteractLocks, handle, !bEnabled);
    }

    private static void SetLocked(HashSet<object> locks, object handle, bool bLocked)
    {
        if (bLocked)
        {
            locks.Add(handle);
        }
        else
        {
            locks.Remove(handle);
        }
    }
}
