using HawkNetworking;

/// <summary>
/// One frame of a player's input, sent from the owner to the server through an input buffer.
/// </summary>
public interface IInput
{
    /// <summary>
    /// Clears what must not carry over once no newer input arrives (presses, throttle).
    /// </summary>
    void ResetInput();

    void Serialize(HawkNetWriter writer);

    void Deserialize(HawkNetReader reader);
}
