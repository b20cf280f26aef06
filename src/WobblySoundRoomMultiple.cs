using UnityEngine;

/// <summary>
/// A sound source heard in several sound rooms at once, such as a room and the rooms next to it.
/// </summary>
public class WobblySoundRoomMultiple : MonoBehaviour
{
    [SerializeField]
    private SoundRoom[] soundRooms;

    public void SetSoundRooms(SoundRoom[] soundRooms)
    {
        this.soundRooms = soundRooms;
    }
}
