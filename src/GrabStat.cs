using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps count of the hands holding an object: the first grab and the last release are reported.
/// </summary>
public class GrabStat : MonoBehaviour
{
    public event Action<PlayerCharacter, RagdollHandJoint> onFirstGrab;
    public event Action<PlayerCharacter, RagdollHandJoint> onLastRelease;

    private readonly List<RagdollHandJoint> grabbers = new List<RagdollHandJoint>();

    public void AddGrabber(PlayerCharacter character, RagdollHandJoint handJoint)
    {
        if (grabbers.Contains(handJoint))
        {
            return;
        }

        grabbers.Add(handJoint);
        if (grabbers.Count == 1)
        {
            onFirstGrab?.Invoke(character, handJoint);
        }
    }

    public void RemoveGrabber(PlayerCharacter character, RagdollHandJoint handJoint)
    {
        if (grabbers.Remove(handJoint) && grabbers.Count == 0)
        {
            onLastRelease?.Invoke(character, handJoint);
        }
    }

    /// <summary>
    /// Every hand holding the object lets go.
    /// </summary>
    public void ForceUngrabAll()
    {
        foreach (RagdollHandJoint handJoint in grabbers.ToArray())
        {
            if (handJoint)
            {
                handJoint.ForceUngrab();
            }
            else
            {
                grabbers.Remove(handJoint);
            }
        }
    }
}
