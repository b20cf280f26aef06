/*
 * Drives a robot's idle behaviour from its NPC detection state. NetworkStart subscribes to
 * detection mode changes, applies the current mode once so sound matches the starting state, and
 * hooks the navigation's movement override. In CLEAR or SEARCHING mode the robot spins instead of
 * moving, and in CLEAR mode only a looping moving sound plays. The sound instance is held in
 * movingInstance and released when the mode changes or the object is destroyed.
 */
using FMOD.Studio;
using FMODUnity;
using HawkNetworking;
using UnityEngine;

class SpaceDetectionPositivityRobot : HawkNetworkSubBehaviour
{
    [SerializeField]
    float rotateSpeed = 1;

    [SerializeField]
    private PlayerNPCDetection detection;

    [SerializeField]
    private Rigidbody rotateRB;

    [SerializeField]
    private PlayerNPCNavigation navigation;

    [SerializeField, EventRef]
    private string movingSound;

    [SerializeField]
    private SoundRoomData soundRoom;

    EventInstance movingInstance;

    public override void NetworkStart(HawkNetworkObject networkObject)
    {
        base.NetworkStart(networkObject);

        detection.onDetectionModeChanged += OnDetectionModeChanged;
        OnDetectionModeChanged(detection, detection.GetDetectionIconMode());

        navigation.overrideMovement.AddCallback(OverrideNavMovement);
    }

    bool OverrideNavMovement(PlayerNPCNavigation navigation, Rigidbody rigidbody)
    {
        var detectionMode = detection.GetDetectionIconMode();
        if(detectionMode == PlayerNPCDetection.PlayerNPCDetectionIconMode.CLEAR || detectionMode == PlayerNPCDetection.PlayerNPCDetectionIconMode.SEARCHING)
        {
            // Rotates by fixedDeltaTime times rotateSpeed degrees per call about the body's own up
            // axis; at 0.02 and speed 1 that is 0.02 degrees.
            Quaternion rot = Quaternion.AngleAxis(Time.fixedDeltaTime * rotateSpeed, rotateRB.transform.up);
            rotateRB.MoveRotation(rotateRB.rotation * rot);

            // Returns true only in CLEAR or SEARCHING mode, and false in every other mode.
            return true;
        }  

        return false;
    }

    private void OnDestroy()
    {
        // Destruction stops the sound at once, with no fade-out.
        if(movingInstance.isValid())
        {
            movingInstance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
            WobblySoundRoomManager.ReleaseInstance(soundRoom, movingInstance);
        }
    }

    void OnDetectionModeChanged(PlayerNPCDetection npc, PlayerNPCDetection.PlayerNPCDetectionIconMode mode)
    {
        if(mode == PlayerNPCDetection.PlayerNPCDetectionIconMode.CLEAR)
        {
            // A sound starts only if none is playing and an event is set, so repeated CLEAR
            // changes do not stack instances.
            if (!movingInstance.isValid() && string.IsNullOrEmpty(movingSound) == false)
            {
                movingInstance = WobblySoundRoomManager.CreateInstance(soundRoom, movingSound);
                RuntimeManager.AttachInstanceToGameObject(movingInstance, rotateRB.transform);
                movingInstance.start();
            }
        }
        else
        {
            if (movingInstance.isValid())
            {
                movingInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
                WobblySoundRoomManager.ReleaseInstance(soundRoom, movingInstance);
                // Clearing the handle makes isValid false, so the next CLEAR mode creates a new
                // instance.
                movingInstance.clearHandle();
            }
        }
    }

    

}
