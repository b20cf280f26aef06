using System.Collections.Generic;
using HawkNetworking;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// A panel of touch buttons that is either on or off. While it is on, a player touching it presses
/// it (onButtonPressed, on the server); it can be pressed again once no player touches it.
/// </summary>
public class TouchButtonSet : MonoBehaviour
{
    public UnityEvent onButtonPressed = new UnityEvent();

    [SerializeField]
    private bool bOn = true;

    private readonly HashSet<Collider> touching = new HashSet<Collider>();

    /// <summary>
    /// In the game fireEvent and checkMessage say whether and how the change is sent to the other
    /// peers; this machine is the only one.
    /// </summary>
    public void SetOn(bool on, bool fireEvent = true, bool checkMessage = true)
    {
        bOn = on;
    }

    private void OnTriggerEnter(Collider other)
    {
        if (!other.GetComponentInParent<PlayerCharacter>())
        {
            return;
        }

        touching.RemoveWhere(collider => !collider || !collider.enabled || !collider.gameObject.activeInHierarchy);
        bool bWasUntouched = touching.Count == 0;
        touching.Add(other);
        if (bWasUntouched && bOn && HawkNetworkManager.DefaultInstance.IsServer())
        {
            onButtonPressed.Invoke();
        }
    }

    private void OnTriggerExit(Collider other)
    {
        touching.Remove(other);
    }
}
