using System;
using UnityEngine;

/// <summary>
/// Gives its object a GUID that others find it by through the GUIDComponentManager. It is listed
/// from when it wakes until it is destroyed, hidden or not.
/// </summary>
public class GUIDComponent : MonoBehaviour
{
    [SerializeField]
    private string guid;

    private Guid registeredGuid;

    private void Awake()
    {
        if (Guid.TryParse(guid, out registeredGuid))
        {
            UnitySingleton<GUIDComponentManager>.Instance.Assign(registeredGuid, this);
        }
        else
        {
            Debug.LogWarning(name + ": GUIDComponent has no valid guid (" + guid + ").");
        }
    }

    private void OnDestroy()
    {
        if (registeredGuid != Guid.Empty && UnitySingleton<GUIDComponentManager>.InstanceExists)
        {
            UnitySingleton<GUIDComponentManager>.GetRawInstance().Unassign(registeredGuid, this);
        }
    }
}
