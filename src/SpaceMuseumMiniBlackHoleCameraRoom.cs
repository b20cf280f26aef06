/*
 * Moves a local player's gameplay camera from wherever it was when the room was entered toward a
 * target transform. SetupRoom records, per local player id, the entry time and starting pose, and
 * may play a zoom sound. UpdateCamera then blends from that pose to the target by elapsed time
 * over smoothTime.
 */
using FMODUnity;
using System;
using UnityEngine;
using Rewired;

public class SpaceMuseumMiniBlackHoleCameraRoom : CameraRoom
{
    [SerializeField]
    Transform targetTransform;
    [SerializeField]
    float smoothTime = 1.0f;
    [SerializeField]
    bool bSmooth;
    [SerializeField]
    bool bAllowCameraZoom = true;
    [SerializeField]
    [EventRef]
    string cameraZoomSound;

    /// <summary>
    /// Both arrays are sized by Rewired's player count on first setup and indexed by local player
    /// id, so SetupRoom must run for a player before UpdateCamera.
    /// </summary>
    float[] localPlayersTimeSinceSetup;
    Tuple<Vector3, Quaternion>[] localPlayersStart;

    public override void SetupRoom(GameplayCamera gameplayCamera)
    {
        base.SetupRoom(gameplayCamera);

        if(localPlayersTimeSinceSetup == null)
            localPlayersTimeSinceSetup = new float[ReInput.players.playerCount];

        if (localPlayersStart == null)
            localPlayersStart = new Tuple<Vector3, Quaternion>[ReInput.players.playerCount];

        int localPlayerId = gameplayCamera.GetPlayerController().GetLocalPlayerid();

        localPlayersTimeSinceSetup[localPlayerId] = Time.time;
        localPlayersStart[localPlayerId] = new Tuple<Vector3, Quaternion>(gameplayCamera.transform.position, gameplayCamera.transform.rotation);

        // The zoom sound needs a sound reference, zoom allowed and a target; otherwise setup stays
        // silent.
        if (!string.IsNullOrEmpty(cameraZoomSound) && bAllowCameraZoom && targetTransform)
            RuntimeManager.PlayOneShotAttached(cameraZoomSound, targetTransform.gameObject);
    }

    public override void UpdateCamera(GameplayCamera gameplayCamera)
    {
        int localPlayerId = gameplayCamera.GetPlayerController().GetLocalPlayerid();

        float localPlayerTimeSinceSetup = localPlayersTimeSinceSetup[localPlayerId];

        // Elapsed fraction of the blend; with smoothTime 1 and 0.5 seconds since setup, t is 0.5
        // and the camera sits halfway. Lerp and Slerp clamp t to 1, so the camera then stays on
        // the target.
        float t = (Time.time - localPlayerTimeSinceSetup) / smoothTime;

        Tuple<Vector3, Quaternion> localPlayerStart = localPlayersStart[localPlayerId];

        Vector3 lerpedPos = Vector3.Lerp(localPlayerStart.Item1, targetTransform.transform.position, t);
        Quaternion lerpedRot = Quaternion.Slerp(localPlayerStart.Item2, targetTransform.transform.rotation, t);

        gameplayCamera.transform.SetPositionAndRotation(lerpedPos, lerpedRot);
    }
    public void SetAllowCameraZoom(bool bAllowCameraZoom)
    {
        this.bAllowCameraZoom = bAllowCameraZoom;
    }
}
