using UnityEngine;

/// <summary>
/// A tool swung by hand, such as a pickaxe. A hit counts at most once every hitCooldownSeconds, so
/// one swing that touches several times lands once; a counted hit gives the tool's damage.
/// </summary>
public class HandTool : MonoBehaviour
{
    [SerializeField]
    private sbyte damage = 1;

    [SerializeField]
    private float hitCooldownSeconds = 0.25f;

    private float timeSinceHit = float.NegativeInfinity;

    public bool TryHit(out sbyte damage)
    {
        if (Time.time - timeSinceHit < hitCooldownSeconds)
        {
            damage = 0;
            return false;
        }

        timeSinceHit = Time.time;
        damage = this.damage;
        return true;
    }
}
