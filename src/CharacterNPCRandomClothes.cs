using UnityEngine;

/// <summary>
/// Dresses a non-player character in random clothes from the game's NPC clothing when it starts.
/// </summary>
public class CharacterNPCRandomClothes : MonoBehaviour
{
    private static readonly ClothingSelectionType[] RandomizedSlots = { ClothingSelectionType.Bodysuit, ClothingSelectionType.LongSleeveShirt, ClothingSelectionType.Pants };

    private void Start()
    {
        CharacterCustomize customize = GetComponent<CharacterCustomize>();
        ClothingScriptableObject clothing = UnitySingleton<ClothingManager>.Instance.GetNPCClothing();
        if (!customize || !clothing)
        {
            return;
        }

        foreach (ClothingSelectionType slot in RandomizedSlots)
        {
            customize.RndClothing(slot, clothing);
        }
    }
}
