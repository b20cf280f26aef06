using UnityEngine;

/// <summary>
/// Told by a Water or WaterMask volume when one of its colliders enters or leaves it.
/// </summary>
public interface IWaterInteract
{
    void OnEnteredWater(Water water, Collider collider);

    void OnExitedWater(Water water, Collider collider);

    void OnEnteredWaterMask(WaterMask waterMask, Collider collider);

    void OnExitedWaterMask(WaterMask waterMask, Collider collider);
}
