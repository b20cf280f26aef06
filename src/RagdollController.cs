using UnityEngine;

/// <summary>
/// Whether a character is standing or a limp ragdoll. A ragdoll stands up again after a while (a
/// knockout takes longer), unless its state is locked.
/// </summary>
public class RagdollController : MonoBehaviour
{
    [SerializeField]
    private float ragdollSeconds = 1f;

    [SerializeField]
    private float knockoutSeconds = 4f;

    private bool bRagdoll;
    private bool bLocked;
    private float standUpTime;

    /// <summary>
    /// True while the character holds itself up (an active ragdoll), false while it is limp.
    /// </summary>
    public bool IsActiveRagdoll()
    {
        return !bRagdoll;
    }

    public void Ragdoll()
    {
        SetRagdoll(ragdollSeconds);
    }

    public void Knockout()
    {
        SetRagdoll(knockoutSeconds);
    }

    /// <summary>
    /// Keeps the current state: a ragdoll no longer stands up.
    /// </summary>
    public void LockRagdollState()
    {
        bLocked = true;
    }

    private void SetRagdoll(float seconds)
    {
        if (bLocked)
        {
            return;
        }

        bRagdoll = true;
        standUpTime = Mathf.Max(standUpTime, Time.time + seconds);
    }

    private void Update()
    {
        if (bRagdoll && !bLocked && Time.time >= standUpTime)
        {
            bRagdoll = false;
        }
    }
}
