using System;

/// <summary>
/// What is saved of a player: the clothes they wear, their wardrobe, and data other features keep
/// under keys of their own.
/// </summary>
[Serializable]
public class SavePlayerPersistentData
{
    public PlayerClothesData CurrentClothes { get; set; } = new PlayerClothesData();

    public SaveWardrobeData WardrobeData { get; } = new SaveWardrobeData();

    public SaveExternalData ExternalData { get; } = new SaveExternalData();
}
