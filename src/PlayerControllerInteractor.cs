using System.Collections.Generic;
using Rewired;
using UnityEngine;

/// <summary>
/// A player's interactions: the enter/exit action they are in, the notifications shown to them,
/// and the handles holding their interact input or action interactions off. The player's
/// "Interact" press goes to the action they are in, else to the nearest one within reach; while
/// their gameplay input is off it does nothing.
/// </summary>
public class PlayerControllerInteractor : MonoBehaviour
{
    private const float InteractReach = 2f;

    private ActionEnterExitInteract enteredAction;
    private readonly Dictionary<object, string> notifications = new Dictionary<object, string>();
    private readonly HashSet<object> interactorInputLocks = new HashSet<object>();
    private readonly HashSet<object> actionInteractLocks = new HashSet<object>();

    private void Update()
    {
        PlayerController playerController = GetComponent<PlayerController>();
        PlayerControllerInputManager inputManager = playerController.GetPlayerControllerInputManager();
        Player player = inputManager.IsGameplayInputEnabled() ? inputManager.GetRewiredPlayer() : null;
        Transform playerTransform = playerController.GetPlayerTransform();
        if (player == null || !player.GetButtonDown("Interact") || !playerTransform)
        {
            return;
        }

        ActionInteract action = enteredAction;
        float nearest = InteractReach;
        if (!action)
        {
            foreach (ActionInteract candidate in FindObjectsOfType<ActionInteract>())
            {
                float distance = Vector3.Distance(candidate.transform.position, playerTransform.position);
                if (distance <= nearest)
                {
                    action = candidate;
                    nearest = distance;
                }
            }
        }

        if (action)
        {
            action.Interact(playerController);
        }
    }

    /// <summary>
    /// Off while any handle holds the interact input or action interactions off.
    /// </summary>
    public bool IsInteractEnabled()
    {
        return interactorInputLocks.Count == 0 && actionInteractLocks.Count == 0;
    }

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
