/*
 * Serializable pair of DynamicObject prefabs for a bucket's empty and filled forms.
 */
using System;

using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Events;

[Serializable]
struct SpaceFillBucketData
{
    public DynamicObject bucketPrefab;
    public DynamicObject bucketFilledPrefab;
}
