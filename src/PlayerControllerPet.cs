using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A player's pet: the one out with them, and the handles holding pets off.
/// </summary>
public class PlayerControllerPet : MonoBehaviour
{
    [SerializeField]
    private Pet activePet;

    private readonly HashSet<object> petLocks = new HashSet<object>();

    public Pet GetActivePet()
    {
        return activePet;
    }

    public void ClientSetAllowedPet(object handle, bool isAllowed)
    {
        if (isAllowed)
        {
            petLocks.Remove(handle);
        }
        else
        {
            petLocks.Add(handle);
        }
    }
}
