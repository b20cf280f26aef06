using System;
using UnityEngine.Localization;

/// <summary>
/// The texts of the prompt buttons.
/// </summary>
[Serializable]
public class PersistentContentErrorData
{
    public LocalizedString ui_yes = new LocalizedString();
    public LocalizedString ui_no = new LocalizedString();
}
