using System;
using UnityEngine.Localization;

/// <summary>
/// One line an NPC says in its speech bubble, and how long it stays up.
/// </summary>
[Serializable]
public class NPCDialogLineData
{
    public LocalizedString text = new LocalizedString();
    public float seconds = 3f;
}
