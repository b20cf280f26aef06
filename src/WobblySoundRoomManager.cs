using FMOD.Studio;
using FMODUnity;
using UnityEngine;

/// <summary>
/// Plays sounds in the sound room of the object that makes them. The room only picks the acoustics
/// in the game; here sounds are FMOD state, so the one-shots and instances go straight to FMOD.
/// </summary>
public static class WobblySoundRoomManager
{
    public static void PlayOneShot(SoundRoomData soundRoom, string eventPath, Vector3 position)
    {
        RuntimeManager.PlayOneShot(eventPath, position);
    }

    /// <summary>
    /// An instance at the volume given, not started; the caller starts it and gives it back through
    /// ReleaseInstance.
    /// </summary>
    public static EventInstance CreateInstance(SoundRoomData soundRoom, string eventPath, float volume)
    {
        EventInstance instance = RuntimeManager.CreateInstance(eventPath);
        instance.setVolume(volume);
        return instance;
    }

    public static void ReleaseInstance(SoundRoomData soundRoom, EventInstance instance)
    {
        instance.release();
    }
}
