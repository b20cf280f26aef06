/*
 * Serializable setup holding accepted addressable prefabs, an animation and a UnityEvent named
 * onComplete.
 */
using System;

using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Events;

[Serializable]
struct SpaceBlackHoleMachineData
{
    public AssetReference[] acceptedPrefabs;
    public MissionCommonComponentAnimation animation;
    public UnityEvent onComplete;
}
