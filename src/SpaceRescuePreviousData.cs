/*
 * Plain pair holding a stored position and rotation.
 */
using HawkNetworking;
using UnityEngine;

#region Used Struct

struct SpaceRescuePreviousData
{
    public Vector3 position;
    public Quaternion rotation;
}

#endregion
