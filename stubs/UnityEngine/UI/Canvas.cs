// Stand-in for UnityEngine.Canvas (Unity UI module): a Behaviour; nothing is drawn.
namespace UnityEngine
{
    public sealed class Canvas : Behaviour
    {
    }
}
