using System;
using UnityEngine;
using UnityEngine.AddressableAssets;

/// <summary>
/// A local player's UI: their PlayerBasedUI (made when first asked for), prompts, and UI prefabs
/// put on their gameplay canvas.
/// </summary>
public class PlayerControllerUI : MonoBehaviour
{
    private PlayerBasedUI playerBasedUI;

    /// <summary>
    /// Null for a player of another machine.
    /// </summary>
    public PlayerBasedUI GetPlayerBasedUI()
    {
        if (!playerBasedUI)
        {
            PlayerController playerController = GetComponent<PlayerController>();
            if (!playerController || !playerController.IsLocal())
            {
                return null;
            }

            GameObject ui = new GameObject("PlayerBasedUI");
            ui.transform.SetParent(transform, false);
            playerBasedUI = ui.AddComponent<PlayerBasedUI>();
        }

        return playerBasedUI;
    }

    /// <summary>
    /// Loads prefab onto the gameplay canvas; onCreated gets its UIElement a frame later (null if
    /// the prefab could not be had).
    /// </summary>
    public void CreateUIOnGameplayCanvas(AssetReference prefab, Action<UIElement> onCreated)
    {
        PlayerBasedUI ui = GetPlayerBasedUI();
        if (!ui || prefab == null)
        {
            return;
        }

        prefab.InstantiateAsync(ui.GetUIGameplayCanvas().transform, false).Completed += handle =>
        {
            GameObject instance = handle.Result;
            onCreated?.Invoke(instance ? instance.GetComponent<UIElement>() : null);
        };
    }

    public void Prompt(string title, string description, PromptButtonAction[] buttons)
    {
        PlayerBasedUI ui = GetPlayerBasedUI();
        if (ui)
        {
            ui.GetUIPromptCanvas().ShowPrompt(title, description, buttons);
        }
    }
}
