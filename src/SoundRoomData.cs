using System;

/// <summary>
/// The sound room an object's sounds play in, set in the inspector.
/// </summary>
[Serializable]
public class SoundRoomData
{
    public SoundRoom soundRoom;
}
