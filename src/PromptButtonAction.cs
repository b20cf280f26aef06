using System;

/// <summary>
/// One button of a prompt: its text and what it does when clicked.
/// </summary>
public class PromptButtonAction
{
    public string text;
    public Action action;

    public PromptButtonAction(string text, Action action)
    {
        this.text = text;
        this.action = action;
    }
}
