using FMOD.Studio;
using FMODUnity;

/// <summary>
/// Makes and releases the sound instances that play in a sound room: an instance is told its room
/// through its "SoundRoom" parameter.
/// </summary>
public static class WobblySoundRoomManager
{
    public static EventInstance CreateInstance(SoundRoomData soundRoomData, string eventPath, float volume = 1f)
    {
        EventInstance instance = RuntimeManager.CreateInstance(eventPath);
        instance.setVolume(volume);
        instance.setParameterByName("SoundRoom", soundRoomData != null ? (float)soundRoomData.soundRoom : 0f);
        return instance;
    }

    public static void ReleaseInstance(SoundRoomData soundRoomData, EventInstance instance)
    {
        if (instance.isValid())
        {
            instance.release();
        }
    }
}
