using System.Collections.Generic;
using HawkNetworking;
using UnityEngine;

/// <summary>
/// An area that takes over the gravity of the bodies inside its triggers. A GravityRigidbody
/// counts once however many of its colliders are inside, and only when IsAllowed lets in what it
/// belongs to. Each physics step UpdateGravity acts on the bodies for which this is the current
/// area (the last one they entered).
/// </summary>
public abstract class BaseGravityArea : MonoBehaviour
{
    private readonly Dictionary<GravityRigidbody, HashSet<Collider>> bodies = new Dictionary<GravityRigidbody, HashSet<Collider>>();

    /// <summary>
    /// The bodies inside whose gravity this area has.
    /// </summary>
    protected IEnumerable<GravityRigidbody> gravityRigidbodies
    {
        get
        {
            foreach (GravityRigidbody body in new List<GravityRigidbody>(bodies.Keys))
            {
                if (body && body.GetCurrentGravityArea() == this)
                {
                    yield return body;
                }
            }
        }
    }

    protected abstract void UpdateGravity();

    protected virtual bool IsAllowed(HawkNetworkBehaviour networkBehaviour)
    {
        return true;
    }

    private void OnTriggerEnter(Collider other)
    {
        GravityRigidbody body = other.attachedRigidbody ? other.attachedRigidbody.GetComponent<GravityRigidbody>() : null;
        if (!body || !IsAllowed(body.GetComponentInParent<HawkNetworkBehaviour>()))
        {
            return;
        }

        if (!bodies.TryGetValue(body, out HashSet<Collider> inside))
        {
            inside = new HashSet<Collider>();
            bodies.Add(body, inside);
        }

        if (inside.Add(other) && inside.Count == 1)
        {
            body.EnterGravityArea(this);
        }
    }

    private void OnTriggerExit(Collider other)
    {
        GravityRigidbody body = other.attachedRigidbody ? other.attachedRigidbody.GetComponent<GravityRigidbody>() : null;
        if (body && bodies.TryGetValue(body, out HashSet<Collider> inside) && inside.Remove(other) && inside.Count == 0)
        {
            Remove(body);
        }
    }

    private void FixedUpdate()
    {
        // A destroyed or switched-off collider sends no exit.
        foreach (KeyValuePair<GravityRigidbody, HashSet<Collider>> pair in new List<KeyValuePair<GravityRigidbody, HashSet<Collider>>>(bodies))
        {
            pair.Value.RemoveWhere(collider => !collider || !collider.enabled || !collider.gameObject.activeInHierarchy);
            if (!pair.Key || pair.Value.Count == 0)
            {
                Remove(pair.Key);
            }
        }

        UpdateGravity();
    }

    private void OnDisable()
    {
        foreach (GravityRigidbody body in new List<GravityRigidbody>(bodies.Keys))
        {
            Remove(body);
        }
    }

    private void Remove(GravityRigidbody body)
    {
        bodies.Remove(body);
        if (body)
        {
            body.ExitGravityArea(this);
        }
    }
}
