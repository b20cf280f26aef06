/// <summary>
/// Something with sounds of its own that moves them into another sound room when its room changes.
/// </summary>
public interface IWobblySoundRoomChangeable
{
    void SetSoundRoom(SoundRoom soundRoom);
}
