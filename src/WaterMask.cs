using UnityEngine;

/// <summary>
/// A volume that cuts water away (a boat's hull, a dry room): its trigger tells every
/// IWaterInteract above a collider that enters or leaves.
/// </summary>
public class WaterMask : MonoBehaviour
{
    private void OnTriggerEnter(Collider other)
    {
        foreach (IWaterInteract waterInteract in other.GetComponentsInParent<IWaterInteract>())
        {
            waterInteract.OnEnteredWaterMask(this, other);
        }
    }

    private void OnTriggerExit(Collider other)
    {
        foreach (IWaterInteract waterInteract in other.GetComponentsInParent<IWaterInteract>())
        {
            waterInteract.OnExitedWaterMask(this, other);
        }
    }
}
