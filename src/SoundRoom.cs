/// <summary>
/// The acoustic room a sound plays in. Rooms made at runtime (the rescue dungeon) use their own ids.
/// </summary>
public enum SoundRoom
{
    Default = 0,
    MusicWorldMap = 1
}
