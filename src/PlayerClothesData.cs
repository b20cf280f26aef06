/*
 * Keeps one clothing piece per selection slot in a dictionary. Setting a slot replaces its piece,
 * and a slot that was never set reads as the default value.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// Everything a character wears, one ClothingPieceData per slot.
/// </summary>
[Serializable]
public class PlayerClothesData
{
    private Dictionary<ClothingSelectionType, ClothingPieceData> pieces = new Dictionary<ClothingSelectionType, ClothingPieceData>();

    public ClothingPieceData ClothingHat
    {
        get { return GetPiece(ClothingSelectionType.HAT); }
        set { SetPiece(ClothingSelectionType.HAT, value); }
    }

    public ClothingPieceData GetPiece(ClothingSelectionType selectionType)
    {
        // A missing slot leaves data at its default instead of throwing.
        pieces.TryGetValue(selectionType, out ClothingPieceData data);
        return data;
    }

    public void SetPiece(ClothingSelectionType selectionType, ClothingPieceData data)
    {
        pieces[selectionType] = data;
    }

    public IEnumerable<KeyValuePair<ClothingSelectionType, ClothingPieceData>> GetPieces()
    {
        // Returns the dictionary itself, so it reflects later SetPiece calls.
        return pieces;
    }
}
