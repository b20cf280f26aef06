/// <summary>
/// The slots a character wears clothing in.
/// </summary>
public enum ClothingSelectionType
{
    Head,
    SpaceHelmet,
    Unique,
    Top,
    Bottom,
    Torso,
    Legs,
    Bodysuit,
    LongSleeveShirt,
    Pants,

    // The hat is worn in the space helmet slot (PlayerClothesData.ClothingHat).
    HAT = SpaceHelmet
}
