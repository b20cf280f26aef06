using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The speech of an NPC: one bubble that every player sees, and on request a bubble of its own for
/// a single player (an order shown only to the players near a table).
/// </summary>
public class PlayerNPCDialog : MonoBehaviour
{
    private NPCDialogInstance dialog = new NPCDialogInstance();
    private Dictionary<PlayerController, NPCDialogInstance> playerDialogs = new Dictionary<PlayerController, NPCDialogInstance>();

    private void Update()
    {
        dialog.Tick(Time.deltaTime);
        foreach (var playerDialog in playerDialogs.Values)
            playerDialog.Tick(Time.deltaTime);
    }

    public void PlayDialog(NPCDialogScriptableObject dialogScriptableObject)
    {
        PlayDialog(dialogScriptableObject, NPCDialogType.NPC, true, null);
    }

    public void PlayDialog(NPCDialogScriptableObject dialogScriptableObject, NPCDialogType type)
    {
        PlayDialog(dialogScriptableObject, type, true, null);
    }

    /// <summary>
    /// Without bInterrupt the dialog is dropped while another one plays; owner is who asked for it.
    /// </summary>
    public void PlayDialog(NPCDialogScriptableObject dialogScriptableObject, NPCDialogType type, bool bInterrupt, object owner)
    {
        if (dialogScriptableObject)
            dialog.PlayDialog(dialogScriptableObject.GetLines(), type, bInterrupt, owner);
    }

    public void PlayDialog(NPCDialogLineData[] lines, NPCDialogType type, bool bInterrupt, object owner)
    {
        dialog.PlayDialog(lines, type, bInterrupt, owner);
    }

    public void StopDialog()
    {
        dialog.StopDialog();
    }

    public bool IsPlayingDialog()
    {
        return dialog.IsPlayingDialog();
    }

    /// <summary>
    /// The bubble only this player sees, made on first use.
    /// </summary>
    public NPCDialogInstance GetDialogForPlayer(PlayerController playerController)
    {
        if (!playerController)
            return null;

        if (!playerDialogs.TryGetValue(playerController, out var playerDialog))
        {
            playerDialog = new NPCDialogInstance();
            playerDialogs[playerController] = playerDialog;
        }
        return playerDialog;
    }
}
