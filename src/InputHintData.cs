/// <summary>
/// One input hint on a player's screen: whose it is, the action it is for and its text.
/// </summary>
public class InputHintData
{
    public object owner;
    public string actionName;
    public string text;
    public InputHintAction action;
}
