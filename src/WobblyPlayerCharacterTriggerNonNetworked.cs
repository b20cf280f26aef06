/// <summary>
/// A player trigger that each machine runs on its own: what it reports is what this machine's
/// physics sees. Subclasses react to players through OnPlayerEnter/OnPlayerExit.
/// </summary>
public class WobblyPlayerCharacterTriggerNonNetworked : WobblyPlayerCharacterTriggerBase
{
}
