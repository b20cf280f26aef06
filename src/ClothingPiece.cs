using UnityEngine;

/// <summary>
/// A piece of clothing worn by a character: which slot it is in, the prefab it came from and its
/// primary colour.
/// </summary>
public class ClothingPiece : MonoBehaviour
{
    [SerializeField]
    private Color defaultPrimaryColor = Color.white;

    private CharacterCustomize characterCustomize;
    private ClothingSelectionType selectionType;
    private string prefabKey;
    private ClothingPieceData data;

    internal void Attach(CharacterCustomize characterCustomize, ClothingSelectionType selectionType, string prefabKey, ClothingPieceData data)
    {
        this.characterCustomize = characterCustomize;
        this.selectionType = selectionType;
        this.prefabKey = prefabKey;
        this.data = data;
    }

    internal string GetPrefabKey()
    {
        return prefabKey;
    }

    internal ClothingPieceData GetData()
    {
        return data;
    }

    public CharacterCustomize GetCharacterCustomize()
    {
        return characterCustomize;
    }

    public Color GetPrimaryColor()
    {
        return data.clothingPrimaryColor;
    }

    public void SetPrimaryColor(Color color)
    {
        data.clothingPrimaryColor = color;
    }

    /// <summary>
    /// Back to the piece's own colour.
    /// </summary>
    public void Default()
    {
        SetPrimaryColor(defaultPrimaryColor);
    }
}
