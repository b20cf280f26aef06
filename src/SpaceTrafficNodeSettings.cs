/*
 * Serializable per-node flags, including an optional acceleration override whose inspector slider
 * runs from 0 to 1.
 */
using HawkNetworking;
using UnityEngine;
using UnityEngine.Localization;
using System;
using Unity.Collections;

#region Structures

[System.Serializable]
struct SpaceTrafficNodeSettings
{
    public bool bOverrideAcceleration;
    [Range(0, 1)]
    public float overrideAcceleration;
    public bool bUseBoost;
    public bool bLandingGearDown;
    public bool bUseNodeRotation;
    public bool bInWarp;
}

#endregion
