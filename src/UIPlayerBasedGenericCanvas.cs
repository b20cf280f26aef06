using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The parts of a player's gameplay UI every job shares: the money display, shown while anything
/// asks for it.
/// </summary>
public class UIPlayerBasedGenericCanvas : MonoBehaviour
{
    private readonly HashSet<object> showMoneyHandles = new HashSet<object>();

    public void ShowMoney(object handle)
    {
        showMoneyHandles.Add(handle);
    }

    public void HideMoney(object handle)
    {
        showMoneyHandles.Remove(handle);
    }
}
