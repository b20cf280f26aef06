using UnityEngine;

/// <summary>
/// A hat or helmet: a piece of clothing that knows the GUID of its own prefab.
/// </summary>
public class ClothingHat : ClothingPiece
{
    [SerializeField]
    private string guid;

    public string GetGUIDString()
    {
        return guid;
    }
}
