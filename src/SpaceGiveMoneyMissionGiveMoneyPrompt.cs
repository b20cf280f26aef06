/*
 * Offers a local player a yes/no prompt to pay cost. Yes takes the money and runs giveMoneyDialog,
 * and no runs noDialog. If the player cannot afford it, yes shows the not-enough-money prompt
 * instead. While a prompt is open, the money display is shown on that player's gameplay canvas.
 * Each controller is tracked, so each show is matched by one hide.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization;

class SpaceGiveMoneyMissionGiveMoneyPrompt : MonoBehaviour
{
    [SerializeField]
    private MissionCommonComponentActionInteractMissionDialog giveMoneyDialog;
    [SerializeField]
    private MissionCommonComponentActionInteractMissionDialog noDialog;

    [SerializeField]
    private int cost;

    [SerializeField]
    private LocalizedString
    promptTitleText,
    promptDescText;

    [SerializeField]
    private MissionCommonComponentRequirements requirements;
    /// <summary>
    /// Holds the controllers that are currently showing the money display. A HashSet means repeated
    /// shows or hides for one controller act only once.
    /// </summary>
    private HashSet<PlayerController> showingMoneyPromptControllers = new();

    private void OnDestroy()
    {
        if (showingMoneyPromptControllers.Count > 0)
        {
            // Loops over a copy, because HideMoneyPrompt removes items from the set.
            var handlesCopy = new HashSet<PlayerController>(showingMoneyPromptControllers);
            foreach (var controller in handlesCopy)
            {
                HideMoneyPrompt(this, controller);
            }
        }
    }

    public void ShowMoneyPrompt(PlayerController playerController)
    {
        if (!playerController || !playerController.IsLocal()) return;

        var playerBasedUI = playerController.GetPlayerControllerUI();
        if (playerBasedUI)
        {
            string title = promptTitleText.GetLocalizedString();
            // cost is passed into the description as a format argument.
            string desc = promptDescText.GetLocalizedString(cost);
            var localizationData = PersistentContentManager.Instance.GetErrorData();
            // Without localization data for the yes/no labels, neither the prompt nor the money
            // display is shown.
            if (localizationData == null) return;
            ShowMoneyPrompt(this, playerController);
            playerBasedUI.Prompt(title, desc, new[] {
                new PromptButtonAction(localizationData.ui_yes.GetLocalizedString(), () => OnYes(playerController)),
                new PromptButtonAction(localizationData.ui_no.GetLocalizedString(), () => OnNo(playerController)),
            });
        }
    }

    void OnYes(PlayerController playerController)
    {
        var moneyController = playerController.GetPlayerControllerEmployment();
        if (moneyController)
        {
            // Paying exactly all the money is allowed. With 80 and a cost of 80 the result is 0,
            // but with 50 it is -30 and the payment is refused.
            if (moneyController.GetLocalMoney() - cost < 0)
            {
                // The not-enough-money prompt waits one frame on the shared network coroutine
                // runner, so it appears after this prompt's money display has been hidden.
                HawkNetworking.NetworkCoroutine.Instance.StartCoroutine(NotEnoughMoney());

                IEnumerator NotEnoughMoney()
                {
                    yield return null;
                    playerController.GetPlayerBasedUI().GetUIPromptCanvas().ShowPrompt_NotEnoughMoney();
                }
                HideMoneyPrompt(this, playerController);
                return;
            }

            moneyController.UpdateMoney(-cost);

            if (giveMoneyDialog)
            {
                giveMoneyDialog.Interact(playerController);
            }
        }

        // Also reached when the player has no employment component, so the display is hidden
        // without any charge.
        HideMoneyPrompt(this, playerController);
    }

    void OnNo(PlayerController playerController)
    {
        if (noDialog)
        {
            noDialog.Interact(playerController);
        }

        HideMoneyPrompt(this, playerController);
    }

    void ShowMoneyPrompt(object handle, PlayerController playerController)
    {
        if (!playerController) return;

        // Add returns false for a controller that is already tracked, so ShowMoney runs once per
        // open prompt. The handle passed in is this component.
        if (showingMoneyPromptControllers.Add(playerController))
        {
            var gameplayCanvas = playerController.GetPlayerBasedUI().GetUIGameplayCanvas();
            if (gameplayCanvas)
            {
                var gameplayGenericCanvas = gameplayCanvas.GetGenericCanvas();
                if (gameplayGenericCanvas)
                {
                    gameplayGenericCanvas.ShowMoney(handle);
                }
            }
        }
    }
    void HideMoneyPrompt(object handle, PlayerController playerController)
    {
        if (!playerController) return;

        // Only a controller that was tracked calls HideMoney, so repeated hides have no effect.
        if (showingMoneyPromptControllers.Remove(playerController))
        {
            var gameplayCanvas = playerController.GetPlayerBasedUI().GetUIGameplayCanvas();
            if (gameplayCanvas)
            {
                var gameplayGenericCanvas = gameplayCanvas.GetGenericCanvas();
                if (gameplayGenericCanvas)
                {
                    gameplayGenericCanvas.HideMoney(handle);
                }
            }
        }
    }
}
