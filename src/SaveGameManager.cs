using System;

/// <summary>
/// The game's settings store: onApplySettings tells its listeners when settings are applied.
/// </summary>
public static class SaveGameManager
{
    public static event Action onApplySettings;
}
