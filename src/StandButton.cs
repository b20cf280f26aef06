using System.Collections.Generic;
using HawkNetworking;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// A button players stand on. On the server, while it is interactable, the first player to step
/// onto an empty button presses it (onButtonPressed); it can be pressed again once everyone has
/// stepped off.
/// </summary>
public class StandButton : MonoBehaviour
{
    public UnityEvent onButtonPressed = new UnityEvent();

    [SerializeField]
    private bool bServerInteractable = true;

    private readonly HashSet<Collider> standing = new HashSet<Collider>();

    public void SetServerInteractable(bool bInteractable)
    {
        bServerInteractable = bInteractable;
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other.isTrigger || !other.GetComponentInParent<PlayerCharacter>())
        {
            return;
        }

        standing.RemoveWhere(collider => !collider || !collider.enabled || !collider.gameObject.activeInHierarchy);
        bool bWasEmpty = standing.Count == 0;
        standing.Add(other);
        if (bWasEmpty && bServerInteractable && HawkNetworkManager.DefaultInstance.IsServer())
        {
            onButtonPressed.Invoke();
        }
    }

    // A pad switched off hears no exits, so it forgets who stood on it.
    private void OnDisable()
    {
        standing.Clear();
    }

    private void OnTriggerExit(Collider other)
    {
        standing.Remove(other);
    }
}
