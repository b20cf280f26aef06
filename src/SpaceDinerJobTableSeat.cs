/*
 * Serializable pair of Transforms: a seat and a food placement point.
 */
using System;

using UnityEngine;
using UnityEngine.UI;

#region Used Structures
[Serializable]
struct SpaceDinerJobTableSeat
{
    public Transform seat;
    public Transform foodPlacement;
}
#endregion
