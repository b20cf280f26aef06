using System;

/// <summary>
/// An interaction that only tells its listeners, on the interacting player's machine.
/// </summary>
public class ActionInteractBasic : ActionInteract
{
    public event Action<PlayerController> onInteract;

    protected override void OnInteract(PlayerController playerController)
    {
        onInteract?.Invoke(playerController);
    }
}
