/*
 * Removes this component, not its GameObject, one second after it wakes.
 */
using UnityEngine;

public class SpaceBlackHoleCall : MonoBehaviour
{
    private void Awake()
    {
        Object.Destroy(this, 1f);
    }
}
