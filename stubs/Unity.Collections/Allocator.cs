// Stand-in for Unity.Collections (Unity package): the files only import the namespace; it holds the allocator kinds.
namespace Unity.Collections
{
    public enum Allocator
    {
        Invalid,
        None,
        Temp,
        TempJob,
        Persistent
    }
}
