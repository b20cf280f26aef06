// Stand-in for UnityEngine.Localization.PropertyVariants.TrackedProperties (Unity Localization
// package): imported by the scripts, nothing in it is called.
namespace UnityEngine.Localization.PropertyVariants.TrackedProperties
{
    public interface ITrackedProperty
    {
    }
}
