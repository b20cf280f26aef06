// Stand-in for UnityEngine.ResourceManagement (Addressables package): imported by the scripts,
// nothing in it is called.
namespace UnityEngine.ResourceManagement
{
    public class ResourceManager
    {
    }
}
