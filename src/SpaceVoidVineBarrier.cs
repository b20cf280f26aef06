/*
 * Vine barrier that a server-side sleep opens on every peer and that closes again after
 * sleepDuration. The open RPC is sent with a true flag, and that buffered entry is cleared before
 * the close is sent.
 */
using System.Collections;
using HawkNetworking;
using UnityEngine;

class SpaceVoidVineBarrier : HawkNetworkBehaviour, ISleepable {
    byte RPC_CLIENT_SET_OPEN;

    /// <summary>
    /// Used instead of the seconds argument, which ServerSleep ignores.
    /// </summary>
    [SerializeField] float sleepDuration = 30.0f;

    [SerializeField] Animation animation;
    [SerializeField] AnimationClip openClip;
    [SerializeField] AnimationClip closeClip;

    /// <summary>
    /// Last state applied on this peer; repeated RPCs with the same value play nothing.
    /// </summary>
    bool bCurrentlyOpen;
    Coroutine wakeUpCoroutine;

    protected override void RegisterRPCs(HawkNetworkObject networkObject) {
        base.RegisterRPCs(networkObject);
        RPC_CLIENT_SET_OPEN = networkObject.RegisterRPC(ClientSetOpen, RPCValidateMask.Server);
    }

    public void ServerSleep(float seconds) {
        if (networkObject == null || !networkObject.IsServer()) {
            return;
        }

        // A repeat sleep restarts the timer: sleeping at 0 s and again at 20 s closes the barrier
        // at 50 s with the default 30.
        if (wakeUpCoroutine != null) {
            StopCoroutine(wakeUpCoroutine);
            wakeUpCoroutine = null;
        }
        
        networkObject.SendRPC(RPC_CLIENT_SET_OPEN, true, RPCRecievers.All, true);

        wakeUpCoroutine = StartCoroutine(ServerWakeUpSim());
    }

    IEnumerator ServerWakeUpSim() {
        yield return new WaitForSeconds(sleepDuration);
        
        // Clearing the buffered open first keeps it from being replayed after the barrier has
        // closed.
        networkObject.ClearBuffered(RPC_CLIENT_SET_OPEN);
        networkObject.SendRPC(RPC_CLIENT_SET_OPEN, RPCRecievers.All, false);
    }

    void ClientSetOpen(HawkNetReader reader, HawkRPCInfo info) {
        var bOpen = reader.ReadBoolean();
        if (bCurrentlyOpen == bOpen) {
            return;
        }

        bCurrentlyOpen = bOpen;
        
        if (animation) {
            if (bOpen) {
                if (openClip) {
                    animation.Play(openClip.name);
                }
            } else {
                if (closeClip) {
                    animation.Play(closeClip.name);
                }
            }
        }
    }
}
