/*
 * Runs a networked anti-gravity field that grows when deployed and shrinks back after a set time.
 * A local interaction sends an interact RPC to the server, and with auto-activation the server
 * sends it to itself. The server checks isAllowedToDeploy and broadcasts activated=true to all
 * clients. Each peer then plays the deploy sound, scales the field up and raises deployCallback,
 * while only the server starts a timer that later broadcasts activated=false, which shrinks and
 * hides the field. bActivated and lerpFieldCoroutine are shared by the RPC handlers and the
 * interaction check, so a new deploy is refused while the field is active or still animating.
 */
using FMODUnity;
using HawkNetworking;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AlienSecretGravityPuzzleAntiGravityGenerator : HawkNetworkSubBehaviour {
    /// <summary>
    /// Raised with true as soon as a deploy starts, and with false only after the shrink animation
    /// has finished and the field is hidden.
    /// </summary>
    public delegate void AlienSecretGravityPuzzleAntiGravityGeneratorDeployCallback(bool bDeployed);
    public event AlienSecretGravityPuzzleAntiGravityGeneratorDeployCallback deployCallback;

    byte RPC_CLIENT_SET_ACTIVATED;
    byte RPC_SERVER_INTERACT;

    [SerializeField]
    Transform fieldTransform;

    [SerializeField]
    float fieldScale = 15f;

    [SerializeField]
    ActionInteractBasic actionInteract;

    [SerializeField, EventRef]
    string deploySoundOneshot;

    [SerializeField]
    float deploySecondsAnimation = 0.5f;

    [SerializeField, EventRef]
    string undeploySoundOneshot;

    [SerializeField]
    float undeploySecondsAnimation = 2.5f;

    [SerializeField]
    float timeTillUndeploy = 5f;

    [SerializeField]
    bool bAutoActivate;

    /// <summary>
    /// Checked by the server before it deploys, and locally before interaction is offered.
    /// </summary>
    public HawkFuncBool isAllowedToDeploy = new HawkFuncBool();

    Coroutine lerpFieldCoroutine;
    Coroutine serverUndeployCoroutine;
    bool bActivated;

    /// <summary>
    /// Time of the last local interaction, used to ignore repeat presses within 0.2 seconds.
    /// </summary>
    float timeSinceInteract;

    public override void RegisterRPCs(HawkNetworkObject networkObject) {
        base.RegisterRPCs(networkObject);

        RPC_CLIENT_SET_ACTIVATED = networkObject.RegisterRPC(ClientSetActivated, RPCValidateMask.Server);
        RPC_SERVER_INTERACT = networkObject.RegisterRPC(ServerInteract);
    }

    public override void NetworkStart(HawkNetworkObject networkObject) {
        base.NetworkStart(networkObject);

        if (actionInteract) {
            actionInteract.onInteract += OnInteract;
            actionInteract.isAllowedToInteract.AddCallback(IsAllowedToInteract);
        }
    }

    public override void NetworkPost(HawkNetworkObject networkObject) {
        base.NetworkPost(networkObject);

        // The server sends the interact RPC to itself, so the same deploy checks in ServerInteract
        // apply.
        if (bAutoActivate && networkObject.IsServer()) {
            networkObject.SendRPC(RPC_SERVER_INTERACT, RPCRecievers.Server);
        }
    }

    private void OnInteract(PlayerController playerController) {
        timeSinceInteract = Time.time;
        if (networkObject != null) {
            networkObject.SendRPC(RPC_SERVER_INTERACT, RPCRecievers.Server);
        }
    }

    /// <summary>
    /// Progress is measured after each frame, so the last pass has lerp above 1 and Vector3.Lerp
    /// clamps it, leaving the scale exactly on the target; e.g. seconds 0.5 and a frame 0.6 s in
    /// gives lerp 1.2, the scale equals the target and the loop ends. The coroutine field is
    /// cleared before onFinished, so the callback sees no animation running.
    /// </summary>
    IEnumerator LerpField(Vector3 scaleTarget, float seconds, Action onFinished = null) {
        float lerp = 0;

        Vector3 currentScale = fieldTransform.localScale;
        float time = Time.time;

        while (lerp <= 1f) {
            yield return null;

            lerp = (Time.time - time) / seconds;
            fieldTransform.localScale = Vector3.Lerp(currentScale, scaleTarget, lerp);
        }

        lerpFieldCoroutine = null;
        onFinished?.Invoke();
    }

    void ServerInteract(HawkNetReader reader, HawkRPCInfo info) {
        // Ignoring a deploy while active keeps extra presses from restarting the undeploy timer.
        if (bActivated || !isAllowedToDeploy.Invoke()) {
            return;
        }
        networkObject.SendRPC(RPC_CLIENT_SET_ACTIVATED, true, RPCRecievers.AllClients,
            true);
    }

    void ClientSetActivated(HawkNetReader reader, HawkRPCInfo info) {
        bool bState = reader.ReadBoolean();

        // A repeated state is ignored, so the sound and animation only run on a real change.
        if (bActivated == bState) {
            return;
        }

        bActivated = bState;

        // A new state cancels any running scale animation and pending undeploy so they cannot
        // overwrite it; the new animation starts from whatever scale the old one reached.
        if (lerpFieldCoroutine != null) {
            StopCoroutine(lerpFieldCoroutine);
        }

        if (serverUndeployCoroutine != null) {
            StopCoroutine(serverUndeployCoroutine);
        }

        if (bState) {
            deployCallback?.Invoke(true);
            fieldTransform.gameObject.SetActive(true);
            if (!string.IsNullOrEmpty(deploySoundOneshot)) {
                // Inside a DynamicObject the sound follows this object; otherwise it plays once at
                // the current position.
                if (GetComponentInParent<DynamicObject>()) {
                    RuntimeManager.PlayOneShotAttached(deploySoundOneshot, transform.gameObject);
                } else {
                    RuntimeManager.PlayOneShot(deploySoundOneshot, transform.position);
                }
            }
            lerpFieldCoroutine = StartCoroutine(LerpField(Vector3.one * fieldScale, deploySecondsAnimation));
            // Only the server times the undeploy, so every client switches off from the same RPC.
            if (networkObject.IsServer()) {
                serverUndeployCoroutine = StartCoroutine(ServerUndeploy());
            }

        } else {
            if (!string.IsNullOrEmpty(undeploySoundOneshot)) {
                RuntimeManager.PlayOneShot(undeploySoundOneshot, transform.position);
            }
            lerpFieldCoroutine = StartCoroutine(LerpField(new UnityEngine.Vector3(0.001f, 0.001f, 0.001f), undeploySecondsAnimation, () => {
                fieldTransform.gameObject.SetActive(false);
                deployCallback?.Invoke(false);
            }));
        }
    }

    IEnumerator ServerUndeploy() {
        yield return new WaitForSeconds(timeTillUndeploy);
        // ClearBuffered is called on the activation RPC before the false state is sent to every
        // receiver, which resets bActivated so ServerInteract accepts deploys again.
        networkObject.ClearBuffered(RPC_CLIENT_SET_ACTIVATED);
        networkObject.SendRPC(RPC_CLIENT_SET_ACTIVATED, RPCRecievers.All, false);
    }

    public bool IsActivated() {
        return bActivated;
    }

    private bool IsAllowedToInteract(PlayerController playerController) {
        // Interaction is offered only with a network object, no running scale animation, at least
        // 0.2 s since the last local press, the field inactive and deployment allowed; e.g. a
        // press at 10.0 s blocks another until 10.2 s.
        return networkObject != null && lerpFieldCoroutine == null && Time.time - timeSinceInteract >= 0.2f &&
            !bActivated && isAllowedToDeploy.Invoke();
    }
}
