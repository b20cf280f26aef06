/// <summary>
/// Something that can be put to sleep on the server, for a number of seconds.
/// </summary>
public interface ISleepable
{
    void ServerSleep(float seconds);
}
