// Stand-in for UnityEngine.CanvasGroup (Unity UI module): state only (interactable);
// Selectable.IsInteractable reads interactable from the parents' groups.
namespace UnityEngine
{
    public sealed class CanvasGroup : Behaviour
    {
        bool m_Interactable = true;

        public bool interactable { get => m_Interactable; set => m_Interactable = value; }
    }
}
