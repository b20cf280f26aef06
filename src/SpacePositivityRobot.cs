/*
 * The server picks a random entry from the dialogs array and sends its index to all clients. Each
 * client whose object is active waits dialogDelay seconds, then plays that entry through the
 * PlayerNPCDialog on the same object. RegisterRPCs must run before the server trigger can send.
 */
using System.Collections;
using UnityEngine;
using HawkNetworking;

public class SpacePositivityRobot : HawkNetworkSubBehaviour
{
    private byte RPC_CLIENT_PLAY_DIALOG;

    [SerializeField]
    private float dialogDelay = 0.5f;

    [SerializeField]
    private NPCDialogScriptableObject[] dialogs;

    public override void RegisterRPCs(HawkNetworkObject networkObject)
    {
        base.RegisterRPCs(networkObject);

        RPC_CLIENT_PLAY_DIALOG = networkObject.RegisterRPC(ClientPlayDialog, RPCValidateMask.Server);
    }

    #region Server

    public void ServerTriggerPositivityRobotDialog()
    {
        if (networkObject == null || !networkObject.IsServer())
        {
            return;
        }

        // With a null or empty array no RPC is sent, so clients play nothing.
        if (dialogs == null || dialogs.Length == 0)
        {
            return;
        }

        // With int arguments Random.Range excludes the maximum, giving 0 to Length - 1. The index
        // travels as one byte.
        byte dialogIndex = (byte)Random.Range(0, dialogs.Length);

        networkObject.SendRPC(RPC_CLIENT_PLAY_DIALOG, RPCRecievers.All, dialogIndex);
    }

    #endregion

    #region Client

    private void ClientPlayDialog(HawkNetReader reader, HawkRPCInfo info)
    {
        byte index = reader.ReadByte();

        // Play the dialog after a short delay
        if (gameObject.activeInHierarchy)
        {
            StartCoroutine(TriggerPositivityRobotDialog());

            IEnumerator TriggerPositivityRobotDialog()
            {
                yield return new WaitForSeconds(dialogDelay);

                // Looked up after the wait, so a PlayerNPCDialog removed during the delay is found
                // missing and nothing plays.
                PlayerNPCDialog dialog = GetComponent<PlayerNPCDialog>();
                // The received index is checked against this client's own array before use.
                if (dialog && dialogs.Length > 0 && index < dialogs.Length)
                {
                    dialog.PlayDialog(dialogs[index], NPCDialogType.SafePlace);
                }
            }
        }
    }

    #endregion
}
