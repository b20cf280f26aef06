/// <summary>
/// A foot of a character's ragdoll.
/// </summary>
public class RagdollFoot : RagdollPart
{
}
