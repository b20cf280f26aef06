using FMOD.Studio;
using FMODUnity;
using UnityEngine;

/// <summary>
/// Plays an FMOD event at this object while it is active: the event starts in its sound room when
/// the object is enabled and fades out when it is disabled. TriggerCue moves a sustained event on
/// to its ending part.
/// </summary>
public class WobblySoundEmitter : MonoBehaviour
{
    [SerializeField]
    [EventRef]
    private string eventPath;

    [SerializeField]
    private SoundRoomData soundRoom = new SoundRoomData();

    private EventInstance instance;

    private void OnEnable()
    {
        if (string.IsNullOrEmpty(eventPath))
        {
            return;
        }

        instance = WobblySoundRoomManager.CreateInstance(soundRoom, eventPath);
        RuntimeManager.AttachInstanceToGameObject(instance, transform);
        instance.start();
    }

    private void OnDisable()
    {
        if (instance.isValid())
        {
            instance.stop(STOP_MODE.ALLOWFADEOUT);
            WobblySoundRoomManager.ReleaseInstance(soundRoom, instance);
            instance.clearHandle();
        }
    }

    public void TriggerCue()
    {
        if (instance.isValid())
        {
            instance.triggerCue();
        }
    }
}
