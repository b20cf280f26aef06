using HawkNetworking;
using UnityEngine;

/// <summary>
/// Something a player can interact with. The game's input calls Interact with the player's
/// controller; it goes ahead when the player's interactor is not held off, the action is
/// interactable and every isAllowedToInteract callback agrees.
/// </summary>
public abstract class ActionInteract : HawkNetworkBehaviour
{
    public readonly HawkFuncBool<PlayerController> isAllowedToInteract = new HawkFuncBool<PlayerController>();

    [SerializeField] protected bool bInteractable = true;

    public void Interact(PlayerController playerController)
    {
        if (playerController && playerController.GetPlayerControllerInteractor().IsInteractEnabled() && IsAllowedToInteract(playerController))
            OnInteract(playerController);
    }

    public virtual bool IsAllowedToInteract(PlayerController playerController)
    {
        return isActiveAndEnabled && bInteractable && isAllowedToInteract.Invoke(playerController);
    }

    public GameObject GetGameObject()
    {
        return gameObject;
    }

    protected abstract void OnInteract(PlayerController playerController);
}
