// Stand-in for the parts of the HawkNetworking library (the game's networking) that live outside its
// namespace: the files use them without importing HawkNetworking.
using System;
using UnityEngine;

// Marks a field that the inspector shows read-only.
[AttributeUsage(AttributeTargets.Field)]
public sealed class HawkReadOnlyAttribute : PropertyAttribute
{
}

// Syncs a transform over the network. This machine owns every object, so its state is always here.
public class HawkTransformSync : MonoBehaviour
{
    public bool HasRecievedInitialWithDelay() => true;
}
