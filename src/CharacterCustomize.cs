using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;

/// <summary>
/// What a character wears: one ClothingPiece per slot, loaded through Addressables (a piece's
/// prefab is keyed by its GUID) under the slot's bone. Also the character's colour and render
/// cut-off, and whether its clothing abilities are allowed.
/// </summary>
public class CharacterCustomize : MonoBehaviour
{
    public event Action<CharacterCustomize> onClothesChanged;

    [SerializeField]
    private bool bAllowedCustoms = true;

    [SerializeField]
    private Color defaultCharacterColor = Color.white;

    private Color characterColor = Color.white;
    private float currentRenderCutOff;

    private readonly Dictionary<ClothingSelectionType, ClothingPieceData> clothes = new Dictionary<ClothingSelectionType, ClothingPieceData>();
    private readonly Dictionary<ClothingSelectionType, ClothingPiece> pieces = new Dictionary<ClothingSelectionType, ClothingPiece>();

    private void Awake()
    {
        characterColor = defaultCharacterColor;
    }

    public bool IsAllowedCustoms()
    {
        return bAllowedCustoms;
    }

    /// <summary>
    /// The bone of that name (Hip, Chest, Head, …) in the character.
    /// </summary>
    public Transform GetBone(string boneName)
    {
        foreach (Transform bone in GetComponentsInChildren<Transform>(true))
        {
            if (bone.name == boneName)
            {
                return bone;
            }
        }

        return null;
    }

    public ClothingPiece GetClothingPiece(ClothingSelectionType selectionType)
    {
        pieces.TryGetValue(selectionType, out ClothingPiece piece);
        return piece;
    }

    public ClothingPiece[] GetAttachedClothing()
    {
        List<ClothingPiece> attached = new List<ClothingPiece>();
        foreach (ClothingPiece piece in pieces.Values)
        {
            if (piece)
            {
                attached.Add(piece);
            }
        }

        return attached.ToArray();
    }

    /// <summary>
    /// Whether every one of these prefabs is worn (nothing asked for counts as worn).
    /// </summary>
    public bool IsWearing(AssetReference[] clothing)
    {
        if (clothing == null)
        {
            return true;
        }

        foreach (AssetReference reference in clothing)
        {
            if (reference == null)
            {
                continue;
            }

            bool bWorn = false;
            foreach (ClothingPiece piece in GetAttachedClothing())
            {
                if (piece.GetPrefabKey() == reference.AssetGUID)
                {
                    bWorn = true;
                    break;
                }
            }

            if (!bWorn)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Everything worn, with each piece's current colour.
    /// </summary>
    public PlayerClothesData GetClothesData()
    {
        PlayerClothesData data = new PlayerClothesData();
        foreach (KeyValuePair<ClothingSelectionType, ClothingPieceData> slot in clothes)
        {
            ClothingPiece piece = GetClothingPiece(slot.Key);
            data.SetPiece(slot.Key, piece ? piece.GetData() : slot.Value);
        }

        return data;
    }

    public void SetClothesData(PlayerClothesData clothesData)
    {
        if (clothesData == null)
        {
            return;
        }

        foreach (KeyValuePair<ClothingSelectionType, ClothingPieceData> slot in clothesData.GetPieces())
        {
            SetClothesData(slot.Value, slot.Key);
        }
    }

    /// <summary>
    /// Puts on the piece the data names (its prefab GUID as the Addressables key); an empty GUID
    /// leaves the slot empty.
    /// </summary>
    public void SetClothesData(ClothingPieceData data, ClothingSelectionType selectionType)
    {
        AssetReference prefab = data.clothingPrefabGUID == Guid.Empty ? null : new AssetReference(data.clothingPrefabGUID.ToString());
        SetClothingPiece(prefab, selectionType, null, data);
    }

    /// <summary>
    /// Takes off what is in the slot and puts on prefab, dressed as data says. The piece is loaded
    /// a frame later; onReady then gets it.
    /// </summary>
    public void SetClothingPiece(AssetReference prefab, ClothingSelectionType selectionType, Action<ClothingPiece> onReady, ClothingPieceData data)
    {
        RemoveClothingPiece(selectionType);
        clothes[selectionType] = data;

        if (prefab == null || !prefab.RuntimeKeyIsValid())
        {
            onClothesChanged?.Invoke(this);
            return;
        }

        Transform bone = GetBone(GetBoneName(selectionType)) ?? transform;
        prefab.InstantiateAsync(bone, false).Completed += handle =>
        {
            GameObject instance = handle.Result;
            if (!instance)
            {
                return;
            }

            // Taken off, or replaced, while it was loading.
            if (!this || !clothes.TryGetValue(selectionType, out ClothingPieceData current) || !current.Equals(data) || GetClothingPiece(selectionType))
            {
                Destroy(instance);
                return;
            }

            ClothingPiece piece = instance.GetComponent<ClothingPiece>() ?? instance.AddComponent<ClothingPiece>();
            piece.Attach(this, selectionType, prefab.AssetGUID, data);
            pieces[selectionType] = piece;
            onReady?.Invoke(piece);
            onClothesChanged?.Invoke(this);
        };
    }

    /// <summary>
    /// Dresses the slot in a piece picked at random from the clothing, in a random colour.
    /// </summary>
    public void RndClothing(ClothingSelectionType selectionType, ClothingScriptableObject clothing)
    {
        AssetReference prefab = clothing ? clothing.GetRandomClothing() : null;
        if (prefab == null)
        {
            return;
        }

        Guid.TryParse(prefab.AssetGUID, out Guid prefabGuid);
        SetClothingPiece(prefab, selectionType, null, new ClothingPieceData
        {
            clothingPrefabGUID = prefabGuid,
            clothingPrimaryColor = new Color(UnityEngine.Random.value, UnityEngine.Random.value, UnityEngine.Random.value)
        });
    }

    /// <summary>
    /// Tints the character: the colour blended toward its own colour by originalBlend (0 is the
    /// colour itself, 1 its own colour). Without bOverride the character goes back to its own.
    /// </summary>
    public void SetCharacterColor(Color color, bool bOverride, float originalBlend)
    {
        characterColor = bOverride ? Color.Lerp(color, defaultCharacterColor, originalBlend) : defaultCharacterColor;
    }

    public void SetCurrentRenderCutOff(float renderCutOff)
    {
        currentRenderCutOff = renderCutOff;
    }

    private void RemoveClothingPiece(ClothingSelectionType selectionType)
    {
        if (pieces.TryGetValue(selectionType, out ClothingPiece piece))
        {
            pieces.Remove(selectionType);
            if (piece)
            {
                Destroy(piece.gameObject);
            }
        }
    }

    private static string GetBoneName(ClothingSelectionType selectionType)
    {
        switch (selectionType)
        {
            case ClothingSelectionType.Head:
            case ClothingSelectionType.SpaceHelmet:
                return "Head";
            case ClothingSelectionType.Bottom:
            case ClothingSelectionType.Legs:
            case ClothingSelectionType.Pants:
                return "Hip";
            default:
                return "Chest";
        }
    }
}
