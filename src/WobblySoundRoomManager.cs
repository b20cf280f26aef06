using FMOD.Studio;
using FMODUnity;
using UnityEngine;

/// <summary>
/// Plays sounds in the sound room they belong to: an instance is made with the room as its
/// "SoundRoom" parameter, and can be moved to another room while it plays. Callers start and stop
/// their instances; releasing one lets it play out.
/// </summary>
public static class WobblySoundRoomManager
{
    private const string SoundRoomParameter = "SoundRoom";

    public static EventInstance CreateInstance(SoundRoomData soundRoomData, string path, float volume = 1f)
    {
        EventInstance instance = RuntimeManager.CreateInstance(path);
        instance.setParameterByName(SoundRoomParameter, (float)soundRoomData.soundRoom);
        instance.setVolume(volume);
        return instance;
    }

    public static void ReleaseInstance(SoundRoomData soundRoomData, EventInstance instance)
    {
        if (instance.isValid())
            instance.release();
    }

    public static void ChangeSoundRoom(EventInstance instance, SoundRoom from, SoundRoom to)
    {
        instance.setParameterByName(SoundRoomParameter, (float)to);
    }

    public static void PlayOneShot(SoundRoomData soundRoomData, string path, Vector3 position)
    {
        if (string.IsNullOrEmpty(path))
            return;

        RuntimeManager.PlayOneShot(path, position);
    }

    public static void PlayOneShot(SoundRoom soundRoom, string path, Vector3 position)
    {
        PlayOneShot(new SoundRoomData { soundRoom = soundRoom }, path, position);
    }
}
