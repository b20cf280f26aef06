using System;
using UnityEngine;

/// <summary>
/// How a character leaves footprints. The defaults leave none.
/// </summary>
[Serializable]
public class FootPrintEmitterSettings
{
    public GameObject footPrintPrefab;
    public float lifetime = 10f;
}
