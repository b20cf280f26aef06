/*
 * Makes a grabbable NPC speak random dialog lines while it is held. Grab and release calls keep a
 * count. While at least one grab remains, a coroutine picks a dialog index and sends it by RPC to
 * all clients, which play it on the PlayerNPCDialog component.
 */
using HawkNetworking;
using ModWobblyLife;
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(PlayerNPCDialog))]
public class SpaceLostMemoryNPC : HawkNetworkSubBehaviour, IGrabInteract, IModGrabbable
{
    private const float DialogInterval = 5.0f;
    /// <summary>
    /// With fewer than 256 dialogs, 255 never equals a Random.Range index, so the first pick is
    /// never shifted.
    /// </summary>
    private const byte NoLastPlayedDialog = byte.MaxValue;

    [SerializeField]
    private NPCDialogScriptableObject[] dialogs;

    private byte RPC_CLIENT_SET_DIALOG;

    private int grabCount;
    private Coroutine grabUpdateCoroutine;
    private byte lastPlayedDialog = NoLastPlayedDialog;

    public override void RegisterRPCs(HawkNetworkObject networkObject)
    {
        base.RegisterRPCs(networkObject);

        RPC_CLIENT_SET_DIALOG = networkObject.RegisterRPC(ClientSetDialog);
    }

    public void OnPlayerArmGrab(PlayerCharacter character, RagdollHandJoint handJoint)
    {
        ++grabCount;
        WorldDynamicObject dynamicObj = GetComponent<WorldDynamicObject>();
        // An original world object is replaced instead of starting speech, though the grab count
        // is still incremented.
        if (dynamicObj && dynamicObj.IsOrignalObject())
        {
            dynamicObj.ForceReplacement();
            return;
        }
        if (grabUpdateCoroutine == null)
            grabUpdateCoroutine = StartCoroutine(GrabUpdate());
    }
    public void OnPlayerArmRelease(PlayerCharacter character, RagdollHandJoint handJoint)
    {
        --grabCount;
        if (grabCount <= 0 && grabUpdateCoroutine != null)
        {
            StopCoroutine(grabUpdateCoroutine);
            grabUpdateCoroutine = null;
        }
    }
    private IEnumerator GrabUpdate()
    {
        float time = 0.0f;
        PlayerNPCDialog npcDialog = GetComponent<PlayerNPCDialog>();
        yield return new WaitForSeconds(1.0f);
        // The timer restarts on every frame a dialog plays, so the next line starts five seconds
        // after the previous one ends.
        for (;;)
        {
            yield return null;
            if (npcDialog.IsPlayingDialog())
            {
                time = Time.time;
                continue;
            }
            if (Time.time - time < DialogInterval) continue;

            time = Time.time;
            byte targetDialog = (byte)(Random.Range(0, dialogs.Length));
            // Bumping a repeat can reach dialogs.Length, and the client's modulo wraps it. For
            // example, with 3 dialogs, a last pick of 2 and a new pick of 2 gives 3, which plays
            // as 0.
            if (lastPlayedDialog == targetDialog)
            {
                ++targetDialog;
            }
            networkObject.SendRPC(RPC_CLIENT_SET_DIALOG, RPCRecievers.All, targetDialog);
            lastPlayedDialog = targetDialog;
        }
    }

    public bool IsGrabbable()
    {
        return true;
    }

    private void ClientSetDialog(HawkNetReader reader, HawkRPCInfo info)
    {
        PlayerNPCDialog nPCDialog = GetComponent<PlayerNPCDialog>();
        if (nPCDialog)
        {
            byte dialogIndex = reader.ReadByte();
            dialogIndex %= (byte)dialogs.Length;
            if (dialogIndex >= 0 && dialogIndex < dialogs.Length)
                nPCDialog.PlayDialog(dialogs[dialogIndex]);
        }
    }
}
