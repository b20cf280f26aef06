using System;
using UnityEngine.Localization;

/// <summary>
/// One line of a mission dialog: what is said, and how long it stays up.
/// </summary>
[Serializable]
public class MissionDialogData
{
    public LocalizedString text;
    public float seconds = 3f;
}
