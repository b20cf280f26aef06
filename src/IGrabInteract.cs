/// <summary>
/// A component on a grabbable object that is told when a player's hand grabs or releases it.
/// </summary>
public interface IGrabInteract
{
    void OnPlayerArmGrab(PlayerCharacter character, RagdollHandJoint handJoint);

    void OnPlayerArmRelease(PlayerCharacter character, RagdollHandJoint handJoint);
}
