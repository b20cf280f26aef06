using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Keeps the rigidbodies inside its trigger. A body counts once however many of its colliders are
/// inside: onTriggerEnter fires when its first collider enters, onTriggerExit when its last one
/// leaves (or is destroyed or switched off).
/// </summary>
public class RigidbodyTriggerEvent : MonoBehaviour
{
    public UnityEvent<RigidbodyTriggerEvent, Rigidbody> onTriggerEnter = new UnityEvent<RigidbodyTriggerEvent, Rigidbody>();
    public UnityEvent<RigidbodyTriggerEvent, Rigidbody> onTriggerExit = new UnityEvent<RigidbodyTriggerEvent, Rigidbody>();

    private readonly List<Rigidbody> rigidbodies = new List<Rigidbody>();
    private readonly Dictionary<Rigidbody, HashSet<Collider>> colliders = new Dictionary<Rigidbody, HashSet<Collider>>();

    /// <summary>
    /// The bodies inside now; the list stays current as bodies come and go.
    /// </summary>
    public List<Rigidbody> GetRigidbodies()
    {
        return rigidbodies;
    }

    private void OnTriggerEnter(Collider other)
    {
        Rigidbody rigidbody = other.attachedRigidbody;
        if (!rigidbody)
        {
            return;
        }

        if (!colliders.TryGetValue(rigidbody, out HashSet<Collider> inside))
        {
            inside = new HashSet<Collider>();
            colliders.Add(rigidbody, inside);
        }

        if (inside.Add(other) && inside.Count == 1)
        {
            rigidbodies.Add(rigidbody);
            onTriggerEnter.Invoke(this, rigidbody);
        }
    }

    private void OnTriggerExit(Collider other)
    {
        foreach (KeyValuePair<Rigidbody, HashSet<Collider>> pair in colliders)
        {
            if (pair.Value.Remove(other) && pair.Value.Count == 0)
            {
                Remove(pair.Key);
                return;
            }
        }
    }

    // A destroyed or switched-off collider sends no exit.
    private void FixedUpdate()
    {
        foreach (KeyValuePair<Rigidbody, HashSet<Collider>> pair in new List<KeyValuePair<Rigidbody, HashSet<Collider>>>(colliders))
        {
            pair.Value.RemoveWhere(collider => !collider || !collider.enabled || !collider.gameObject.activeInHierarchy);
            if (!pair.Key || pair.Value.Count == 0)
            {
                Remove(pair.Key);
            }
        }
    }

    private void OnDisable()
    {
        foreach (Rigidbody rigidbody in new List<Rigidbody>(colliders.Keys))
        {
            Remove(rigidbody);
        }
    }

    private void Remove(Rigidbody rigidbody)
    {
        colliders.Remove(rigidbody);
        rigidbodies.RemoveAll(item => ReferenceEquals(item, rigidbody));
        if (rigidbody)
        {
            onTriggerExit.Invoke(this, rigidbody);
        }
    }
}
