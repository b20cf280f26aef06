using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A box in its object's space (center and size, turned and scaled with the object) that marks out
/// a part of the level.
/// </summary>
public class BoxBounds : MonoBehaviour
{
    [SerializeField]
    private Vector3 center = Vector3.zero;

    [SerializeField]
    private Vector3 size = Vector3.one;

    /// <summary>
    /// The colliders on the layers of layerMask that overlap the box.
    /// </summary>
    public IEnumerable<Collider> Overlaps(int layerMask, QueryTriggerInteraction queryTriggerInteraction)
    {
        return Physics.OverlapBox(transform.TransformPoint(center), Vector3.Scale(size, transform.lossyScale) * 0.5f, transform.rotation, layerMask, queryTriggerInteraction);
    }
}
