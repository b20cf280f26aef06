using System;
using UnityEngine;

/// <summary>
/// What is saved of a player in space: the space helmet they wear (its prefab GUID) and its colour.
/// </summary>
[Serializable]
public class SaveSpacePlayer
{
    public const string Guid = "5d0c3a9e-7b1f-4c62-9e0a-2f7d8b41c6a3";

    public string currentHelmetGuid = "";

    public Color currentHelmetColor = Color.white;
}
