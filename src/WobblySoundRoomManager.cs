using FMOD.Studio;
using FMODUnity;
using UnityEngine;

/// <summary>
/// Plays the game's sounds in their sound room: every event made here carries its room in the
/// "SoundRoom" parameter, from which the mix takes the room's acoustics.
/// </summary>
public static class WobblySoundRoomManager
{
    private const string SoundRoomParameter = "SoundRoom";

    public static EventInstance CreateInstance(SoundRoomData soundRoomData, string path, float volume = 1f)
    {
        EventInstance instance = RuntimeManager.CreateInstance(path);
        instance.setVolume(volume);
        instance.setParameterByName(SoundRoomParameter, (float)(soundRoomData != null ? soundRoomData.soundRoom : SoundRoom.Default));
        return instance;
    }

    /// <summary>
    /// The instance goes once it has stopped.
    /// </summary>
    public static void ReleaseInstance(SoundRoomData soundRoomData, EventInstance instance)
    {
        if (instance.isValid())
        {
            instance.release();
        }
    }

    public static void PlayOneShot(SoundRoomData soundRoomData, string path, Vector3 position)
    {
        if (string.IsNullOrEmpty(path))
        {
            return;
        }

        EventInstance instance = CreateInstance(soundRoomData, path);
        instance.set3DAttributes(position.To3DAttributes());
        instance.start();
        instance.release();
    }

    /// <summary>
    /// Moves a playing instance from one room's acoustics into another's.
    /// </summary>
    public static void ChangeSoundRoom(EventInstance instance, SoundRoom from, SoundRoom to)
    {
        if (instance.isValid() && from != to)
        {
            instance.setParameterByName(SoundRoomParameter, (float)to);
        }
    }
}
