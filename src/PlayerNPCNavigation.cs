using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Walks an NPC's rigidbody from navigation node to navigation node. Each physics step the
/// overrideMovement callbacks go first: if one of them returns true it has moved the NPC itself and
/// the walk waits.
/// </summary>
public class PlayerNPCNavigation : MonoBehaviour
{
    /// <summary>
    /// Callbacks that may take over the NPC's movement for a step.
    /// </summary>
    public class OverrideMovementCallbacks
    {
        private readonly List<Func<PlayerNPCNavigation, Rigidbody, bool>> callbacks = new List<Func<PlayerNPCNavigation, Rigidbody, bool>>();

        public void AddCallback(Func<PlayerNPCNavigation, Rigidbody, bool> callback)
        {
            if (callback != null)
                callbacks.Add(callback);
        }

        /// <summary>
        /// True when any callback took over; every callback is asked.
        /// </summary>
        internal bool Invoke(PlayerNPCNavigation navigation, Rigidbody rigidbody)
        {
            bool bOverridden = false;
            foreach (var callback in callbacks.ToArray())
                bOverridden |= callback(navigation, rigidbody);
            return bOverridden;
        }
    }

    public readonly OverrideMovementCallbacks overrideMovement = new OverrideMovementCallbacks();

    [SerializeField] private Rigidbody rigidbody;
    [SerializeField] private NPCNavigationNodeBase startNode;
    [SerializeField] private float speed = 2f;
    [SerializeField] private float reachedDistance = 0.5f;

    private NPCNavigationNodeBase targetNode;
    private float waitUntilTime;

    private void Awake()
    {
        if (!rigidbody)
            rigidbody = GetComponent<Rigidbody>();
        targetNode = startNode;
    }

    private void FixedUpdate()
    {
        if (!rigidbody || overrideMovement.Invoke(this, rigidbody) || !targetNode || Time.time < waitUntilTime)
            return;

        Vector3 toNode = targetNode.transform.position - rigidbody.position;
        toNode.y = 0f;
        if (toNode.magnitude <= reachedDistance)
        {
            var reachedNode = targetNode;
            targetNode = reachedNode.GetNextNode();
            waitUntilTime = Time.time + reachedNode.GetWaitSeconds();
            reachedNode.OnReached(this);
            return;
        }

        float step = Mathf.Min(speed * Time.fixedDeltaTime, toNode.magnitude);
        rigidbody.MovePosition(rigidbody.position + toNode.normalized * step);
    }
}
