using System.Collections.Generic;
using Rewired;
using UnityEngine;

/// <summary>
/// The button pictures shown for input actions: one sprite per action, named after it.
/// </summary>
public static class InputGlyphs
{
    private static readonly Dictionary<string, Sprite> glyphs = new Dictionary<string, Sprite>();

    /// <summary>
    /// Null without a player or an action.
    /// </summary>
    public static Sprite GetGlyph(Player player, string actionName)
    {
        if (player == null || string.IsNullOrEmpty(actionName))
        {
            return null;
        }

        if (!glyphs.TryGetValue(actionName, out Sprite glyph) || !glyph)
        {
            glyph = new Sprite { name = actionName };
            glyphs[actionName] = glyph;
        }

        return glyph;
    }
}
