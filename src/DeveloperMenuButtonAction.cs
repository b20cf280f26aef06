/*
 * Pairs a label with a PlayerController callback. Assign makes a Button's click run that callback
 * with the given controller and writes the label into the button's TextMeshPro child.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;


public class DeveloperMenuButtonAction
{
    string text;
    Action<PlayerController> action;

    public DeveloperMenuButtonAction(string text, Action<PlayerController> action)
    {
        this.text = text;
        this.action = action;
    }

    public void Assign(Button button, PlayerController playerController)
    {
        if (button)
        {
            // Each call adds a listener without removing earlier ones, so assigning twice fires
            // both.
            button.onClick.AddListener(() => 
            {
                action?.Invoke(playerController);
            });

            var buttonText = button.GetComponentInChildren<TextMeshProUGUI>();
            if (buttonText)
                buttonText.text = text;
        }
    }

    public string GetText()
    {
        return text;
    }
}
