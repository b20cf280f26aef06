using UnityEngine;

/// <summary>
/// A canvas that belongs to one player: the one whose UI it is put on.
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
}
