using UnityEngine;

/// <summary>
/// A body of water: its trigger tells every IWaterInteract above a collider that enters or leaves.
/// </summary>
public class Water : MonoBehaviour
{
    private void OnTriggerEnter(Collider other)
    {
        foreach (IWaterInteract waterInteract in other.GetComponentsInParent<IWaterInteract>())
        {
            waterInteract.OnEnteredWater(this, other);
        }
    }

    private void OnTriggerExit(Collider other)
    {
        foreach (IWaterInteract waterInteract in other.GetComponentsInParent<IWaterInteract>())
        {
            waterInteract.OnExitedWater(this, other);
        }
    }
}
