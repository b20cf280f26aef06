using System;
using UnityEngine;

/// <summary>
/// A point an NPC walks to. When one arrives the node's callbacks are told, and the NPC goes on to
/// one of nextNodes (picked at random), or stops if there is none.
/// </summary>
public class NPCNavigationNodeBase : MonoBehaviour
{
    [SerializeField] private NPCNavigationNodeBase[] nextNodes;

    private Action<NPCNavigationNodeBase, PlayerNPCNavigation> reachedNodeCallbacks;

    public void AddReachedNodeCallback(Action<NPCNavigationNodeBase, PlayerNPCNavigation> callback)
    {
        reachedNodeCallbacks += callback;
    }

    /// <summary>
    /// How long an NPC stays here before it walks on.
    /// </summary>
    public virtual float GetWaitSeconds()
    {
        return 0f;
    }

    internal NPCNavigationNodeBase GetNextNode()
    {
        if (nextNodes == null || nextNodes.Length == 0)
            return null;
        return nextNodes[UnityEngine.Random.Range(0, nextNodes.Length)];
    }

    internal void OnReached(PlayerNPCNavigation navigation)
    {
        reachedNodeCallbacks?.Invoke(this, navigation);
    }
}
