using UnityEngine;

/// <summary>
/// A navigation node where the NPC waits waitSeconds before walking on.
/// </summary>
public class NPCNavigationNode : NPCNavigationNodeBase
{
    [SerializeField] private float waitSeconds;

    public override float GetWaitSeconds()
    {
        return waitSeconds;
    }
}
