/*
 * Keeps three maps keyed by GUID: the live components, the assign callbacks and the unassign
 * callbacks. GUIDComponent calls Assign when it wakes and Unassign when it is destroyed. Each call
 * that actually changes a component list runs that GUID's matching callbacks with the component.
 * Adding a callback does not run it for components already assigned, so those must be fetched with
 * GetGUIDComponents.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// Finds GUIDComponents by GUID. Several components may share one GUID. Callbacks added for a
/// GUID run as components with it are assigned (wake) or unassigned (are destroyed).
/// </summary>
public class GUIDComponentManager : UnitySingleton<GUIDComponentManager>
{
    private readonly Dictionary<Guid, List<GUIDComponent>> components = new Dictionary<Guid, List<GUIDComponent>>();
    private readonly Dictionary<Guid, List<Action<GUIDComponent>>> assignedCallbacks = new Dictionary<Guid, List<Action<GUIDComponent>>>();
    private readonly Dictionary<Guid, List<Action<GUIDComponent>>> unassignedCallbacks = new Dictionary<Guid, List<Action<GUIDComponent>>>();

    /// <summary>
    /// The first live component with the GUID, or null.
    /// </summary>
    public GUIDComponent GetFirstGUIDComponent(Guid guid)
    {
        // GetGUIDComponents never returns an empty list, so a non-null result always has an
        // element 0.
        List<GUIDComponent> found = GetGUIDComponents(guid);
        return found != null ? found[0] : null;
    }

    /// <summary>
    /// The live components with the GUID, or null when there is none.
    /// </summary>
    public List<GUIDComponent> GetGUIDComponents(Guid guid)
    {
        if (!components.TryGetValue(guid, out List<GUIDComponent> list))
        {
            return null;
        }

        // Entries whose object has been destroyed are pruned before answering.
        list.RemoveAll(component => !component);
        // A copy is returned, so callers can change it without touching the registry. If the list
        // is empty after pruning, the result is null.
        return list.Count > 0 ? new List<GUIDComponent>(list) : null;
    }

    public void AddAssignedCallback(Guid guid, Action<GUIDComponent> callback)
    {
        Add(assignedCallbacks, guid, callback);
    }

    public void RemoveAssignedCallback(Guid guid, Action<GUIDComponent> callback)
    {
        Remove(assignedCallbacks, guid, callback);
    }

    public void AddUnassignedCallback(Guid guid, Action<GUIDComponent> callback)
    {
        Add(unassignedCallbacks, guid, callback);
    }

    public void RemoveUnassignedCallback(Guid guid, Action<GUIDComponent> callback)
    {
        Remove(unassignedCallbacks, guid, callback);
    }

    internal void Assign(Guid guid, GUIDComponent component)
    {
        if (!components.TryGetValue(guid, out List<GUIDComponent> list))
        {
            list = new List<GUIDComponent>();
            components.Add(guid, list);
        }

        // A duplicate assign adds nothing and runs no callback.
        if (!list.Contains(component))
        {
            list.Add(component);
            Invoke(assignedCallbacks, guid, component);
        }
    }

    internal void Unassign(Guid guid, GUIDComponent component)
    {
        // Callbacks run only when the component was actually in the list, so a second Unassign for
        // the same component does nothing.
        if (components.TryGetValue(guid, out List<GUIDComponent> list) && list.RemoveAll(item => ReferenceEquals(item, component)) > 0)
        {
            Invoke(unassignedCallbacks, guid, component);
        }
    }

    private static void Add(Dictionary<Guid, List<Action<GUIDComponent>>> callbacks, Guid guid, Action<GUIDComponent> callback)
    {
        // Null callbacks are dropped here, so Invoke never calls a null.
        if (callback == null)
        {
            return;
        }

        if (!callbacks.TryGetValue(guid, out List<Action<GUIDComponent>> list))
        {
            list = new List<Action<GUIDComponent>>();
            callbacks.Add(guid, list);
        }

        // Duplicates are kept: a callback added twice runs twice, and each Remove takes out one
        // copy.
        list.Add(callback);
    }

    private static void Remove(Dictionary<Guid, List<Action<GUIDComponent>>> callbacks, Guid guid, Action<GUIDComponent> callback)
    {
        if (callbacks.TryGetValue(guid, out List<Action<GUIDComponent>> list))
        {
            list.Remove(callback);
        }
    }

    private static void Invoke(Dictionary<Guid, List<Action<GUIDComponent>>> callbacks, Guid guid, GUIDComponent component)
    {
        if (callbacks.TryGetValue(guid, out List<Action<GUIDComponent>> list))
        {
            // Iterating a snapshot lets a callback add or remove callbacks for the same GUID
            // without breaking the loop.
            foreach (Action<GUIDComponent> callback in list.ToArray())
            {
                callback(component);
            }
        }
    }
}
