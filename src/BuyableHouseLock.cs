using UnityEngine;

/// <summary>
/// A part of a house that stays locked until the house is bought; subclasses act on the change.
/// </summary>
public class BuyableHouseLock : MonoBehaviour
{
    [SerializeField] private bool bLocked = true;

    public bool IsLocked()
    {
        return bLocked;
    }

    /// <summary>
    /// Locks or unlocks; only a change reaches OnLock or OnUnlock.
    /// </summary>
    public void SetLocked(bool bLocked)
    {
        if (this.bLocked == bLocked)
            return;

        this.bLocked = bLocked;
        if (bLocked)
            OnLock();
        else
            OnUnlock();
    }

    protected virtual void OnUnlock()
    {
    }

    protected virtual void OnLock()
    {
    }
}
