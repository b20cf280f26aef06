using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A body that gravity areas can take over. Of the areas it is inside, the last one it entered is
/// its current area; every change of current area (to none as well) is reported.
/// </summary>
public class GravityRigidbody : MonoBehaviour
{
    public event Action<GravityRigidbody, BaseGravityArea> onCurrentGravityAreaChanged;

    private readonly List<BaseGravityArea> areas = new List<BaseGravityArea>();

    public Rigidbody GetRigidbody()
    {
        return GetComponent<Rigidbody>();
    }

    /// <summary>
    /// Adds to the body's velocity, waking it.
    /// </summary>
    public void ApplyVelocity(Vector3 velocity)
    {
        Rigidbody rigidbody = GetRigidbody();
        if (rigidbody)
        {
            rigidbody.AddForce(velocity, ForceMode.VelocityChange);
        }
    }

    internal BaseGravityArea GetCurrentGravityArea()
    {
        return areas.Count > 0 ? areas[areas.Count - 1] : null;
    }

    internal void EnterGravityArea(BaseGravityArea area)
    {
        if (!areas.Contains(area))
        {
            areas.Add(area);
            onCurrentGravityAreaChanged?.Invoke(this, area);
        }
    }

    internal void ExitGravityArea(BaseGravityArea area)
    {
        BaseGravityArea current = GetCurrentGravityArea();
        areas.RemoveAll(item => ReferenceEquals(item, area));
        if (GetCurrentGravityArea() != current)
        {
            onCurrentGravityAreaChanged?.Invoke(this, GetCurrentGravityArea());
        }
    }
}
