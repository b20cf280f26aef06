using System;
using System.Collections.Generic;

/// <summary>
/// The clothing a player has unlocked, per slot.
/// </summary>
[Serializable]
public class SaveWardrobeData
{
    private readonly Dictionary<ClothingSelectionType, List<ClothingPieceData>> unlockedClothing = new Dictionary<ClothingSelectionType, List<ClothingPieceData>>();

    /// <summary>
    /// The slot's unlocked pieces; the list is the saved one, so changes to it are kept.
    /// </summary>
    public List<ClothingPieceData> GetUnlockedClothingData(ClothingSelectionType selectionType)
    {
        if (!unlockedClothing.TryGetValue(selectionType, out List<ClothingPieceData> pieces))
        {
            pieces = new List<ClothingPieceData>();
            unlockedClothing[selectionType] = pieces;
        }

        return pieces;
    }
}
