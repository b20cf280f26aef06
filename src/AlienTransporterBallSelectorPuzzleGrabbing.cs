/*
 * Internal value type that pairs a ragdoll hand joint with a ball puzzle reference.
 */
using HawkNetworking;
using UnityEngine;
using UnityEngine.Localization;

#region Used Structures
internal struct AlienTransporterBallSelectorPuzzleGrabbing
{
    public RagdollHandJoint handJoint;
    public AlienTransporterBallPuzzle ballPuzzle;
}
#endregion 
