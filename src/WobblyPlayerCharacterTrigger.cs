/// <summary>
/// The networked player trigger: in the game the server's view of who is inside is shared with the
/// clients. On this one machine, server and client at once, it sees the same players either way.
/// </summary>
public class WobblyPlayerCharacterTrigger : WobblyPlayerCharacterTriggerBase
{
}
