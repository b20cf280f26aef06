// Stand-in for Rewired.Data (Rewired input): imported by the scripts, nothing in it is called.
namespace Rewired.Data
{
    public class UserData
    {
    }
}
