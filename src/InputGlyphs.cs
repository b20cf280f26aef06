using System.Collections.Generic;
using Rewired;
using UnityEngine;

/// <summary>
/// The button picture for an action on the controller the player used last, one sprite for each
/// controller type and action (named "Type/action").
/// </summary>
public static class InputGlyphs
{
    private static readonly Dictionary<string, Sprite> glyphs = new Dictionary<string, Sprite>();

    public static Sprite GetGlyph(Player player, string actionName)
    {
        if (player == null || string.IsNullOrEmpty(actionName))
        {
            return null;
        }

        string glyphName = player.controllers.GetLastActiveController().type + "/" + actionName;
        if (!glyphs.TryGetValue(glyphName, out Sprite sprite) || !sprite)
        {
            sprite = new Sprite { name = glyphName };
            glyphs[glyphName] = sprite;
        }

        return sprite;
    }
}
