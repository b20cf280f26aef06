/*
 * Builds one Button object per choice under this canvas and keeps them in a list, so the next
 * prompt or HidePrompt can destroy them. Because ShowPrompt clears first, only one prompt's
 * buttons exist at a time.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows a player one prompt at a time: a title, a description and a button for each choice.
/// Clicking a button closes the prompt and runs the choice.
/// </summary>
public class UIPlayerBasedPromptCanvas : MonoBehaviour
{
    [SerializeField]
    private string notEnoughMoneyTitle = "Not enough money";

    [SerializeField]
    private string okText = "OK";

    private string title;
    private string description;
    private readonly List<Button> buttons = new List<Button>();

    public void ShowPrompt(string title, string description, params PromptButtonAction[] buttonActions)
    {
        // Removes the previous prompt's buttons, so a new prompt replaces the old one instead of
        // adding to it.
        HidePrompt();
        this.title = title;
        this.description = description;

        // A null array, passed explicitly to params, gives a prompt with no buttons.
        foreach (PromptButtonAction buttonAction in buttonActions ?? new PromptButtonAction[0])
        {
            GameObject buttonObject = new GameObject(buttonAction.text);
            buttonObject.transform.SetParent(transform, false);
            Button button = buttonObject.AddComponent<Button>();
            PromptButtonAction clicked = buttonAction;
            button.onClick.AddListener(() =>
            {
                // The prompt is closed before the action runs, so an action that shows another
                // prompt does not have it wiped by this click.
                HidePrompt();
                clicked.action?.Invoke();
            });
            buttons.Add(button);
        }
    }

    public void ShowPrompt_NotEnoughMoney()
    {
        // Gives one OK button with a null action, so clicking it only closes the prompt.
        ShowPrompt(notEnoughMoneyTitle, "", new PromptButtonAction(okText, null));
    }

    public void HidePrompt()
    {
        title = null;
        description = null;
        foreach (Button button in buttons)
        {
            if (button)
            {
                Destroy(button.gameObject);
            }
        }

        buttons.Clear();
    }
}
