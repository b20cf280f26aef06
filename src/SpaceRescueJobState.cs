/// <summary>
/// Byte-backed job phases with explicit values 0, 1 and 2.
/// </summary>
internal enum SpaceRescueJobState : byte
{
    Docking = 0,
    FireAndRescue = 1,
    Escape = 2
}
