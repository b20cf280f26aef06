/// <summary>
/// Something whose sounds can be moved into another sound room.
/// </summary>
public interface IWobblySoundRoomChangeable
{
    void SetSoundRoom(SoundRoom soundRoom);
}
