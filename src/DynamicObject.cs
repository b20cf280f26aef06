using System.Collections.Generic;
using HawkNetworking;
using UnityEngine;

/// <summary>
/// A networked prop that players can pick up. It knows its body and the hands holding it: a hand
/// that grabs it or lets go tells it (through IGrabInteract).
/// </summary>
public class DynamicObject : HawkNetworkBehaviour, IGrabInteract
{
    private readonly List<RagdollHandJoint> grabbers = new List<RagdollHandJoint>();

    public Rigidbody GetRigidbody()
    {
        return GetComponent<Rigidbody>();
    }

    /// <summary>
    /// The hands holding it now; the list changes as hands grab and let go.
    /// </summary>
    public List<RagdollHandJoint> GetGrabbers()
    {
        grabbers.RemoveAll(handJoint => !handJoint);
        return grabbers;
    }

    public bool HasGrabbers()
    {
        return GetGrabbers().Count > 0;
    }

    /// <summary>
    /// Every hand holding it lets go.
    /// </summary>
    public void ForceUngrabAll()
    {
        foreach (RagdollHandJoint handJoint in GetGrabbers().ToArray())
        {
            handJoint.ForceUngrab();
        }
    }

    public void OnPlayerArmGrab(PlayerCharacter character, RagdollHandJoint handJoint)
    {
        if (handJoint && !grabbers.Contains(handJoint))
        {
            grabbers.Add(handJoint);
        }
    }

    public void OnPlayerArmRelease(PlayerCharacter character, RagdollHandJoint handJoint)
    {
        grabbers.Remove(handJoint);
    }
}
