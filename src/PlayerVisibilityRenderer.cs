/*
 * Tracks which player controllers may see this object and switches every child renderer, inactive
 * ones included, on or off to match. Visibility is either an explicit set of controllers or a
 * show-all flag, and each change ends in UpdateRenderers.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Something drawn only for some players (each player's camera sees its own set). Its renderers
/// are on while it is visible to a controller.
/// </summary>
public class PlayerVisibilityRenderer : MonoBehaviour
{
    private readonly HashSet<PlayerController> visibleTo = new HashSet<PlayerController>();
    private bool bShowAll;

    public void Show(PlayerController playerController)
    {
        if (playerController)
        {
            visibleTo.Add(playerController);
        }

        UpdateRenderers();
    }

    public void Hide(PlayerController playerController)
    {
        if (bShowAll)
        {
            // Everyone else keeps seeing it.
            bShowAll = false;
            visibleTo.UnionWith(UnitySingleton<GameInstance>.Instance.GetPlayerControllers());
        }

        visibleTo.Remove(playerController);
        UpdateRenderers();
    }

    public void ShowAll()
    {
        bShowAll = true;
        UpdateRenderers();
    }

    public void HideAll()
    {
        bShowAll = false;
        visibleTo.Clear();
        UpdateRenderers();
    }

    public bool IsVisibleToAController()
    {
        if (bShowAll)
        {
            // Under show-all the answer depends only on whether the game instance has any
            // controllers, not on the set.
            return UnitySingleton<GameInstance>.Instance.GetPlayerControllers().Count > 0;
        }

        // Destroyed controllers are pruned only here, so until then they still count in
        // UpdateRenderers and keep the renderers on.
        visibleTo.RemoveWhere(controller => !controller);
        return visibleTo.Count > 0;
    }

    private void UpdateRenderers()
    {
        bool bVisible = bShowAll || visibleTo.Count > 0;
        foreach (Renderer renderer in GetComponentsInChildren<Renderer>(true))
        {
            renderer.enabled = bVisible;
        }
    }

    protected virtual void OnDisable()
    {
    }
}
