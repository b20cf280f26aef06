/// <summary>
/// Something a switch turns on and off.
/// </summary>
public interface IWobblySetBool
{
    void Set(bool bValue);

    void Toggle();
}
