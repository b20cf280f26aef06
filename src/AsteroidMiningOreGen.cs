/*
 * Serializable ore entry: addressable prefab references, a chance whose inspector slider runs 0 to
 * 100, and an editor-only color and read-only count.
 */
using System;

using UnityEngine;
using UnityEngine.AddressableAssets;

[Serializable]
public struct AsteroidMiningOreGen
{
    [SerializeField]
    public AssetReference[] orePrefabReferences;
    [SerializeField]
    [Range(0, 100)]
    public float chance;
    [SerializeField]
    public Color editorColor;
    [SerializeField]
    [HawkReadOnly]
    public int editorCount;
}
