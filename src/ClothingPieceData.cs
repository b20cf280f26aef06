using System;
using UnityEngine;

/// <summary>
/// One piece of clothing as saved: which prefab (its Addressables GUID) and its primary colour.
/// </summary>
[Serializable]
public struct ClothingPieceData
{
    public Guid clothingPrefabGUID;
    public Color clothingPrimaryColor;
}
