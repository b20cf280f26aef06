/// <summary>
/// Why an NPC speaks; a persistent bubble stays up until it is stopped.
/// </summary>
public enum NPCDialogType
{
    NPC,
    Idle,
    Emote,
    ActionFeedback,
    MissionTrigger,
    SafePlace,
    BubblePersistent
}
