// Stand-in for UnityEngine.UI.Selectable (Unity UI): interactable (with the parents' CanvasGroups),
// Select through the EventSystem, and whether it has the selection.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour, ISelectHandler, IDeselectHandler
    {
        bool m_Interactable = true;

        public bool interactable { get => m_Interactable; set => m_Interactable = value; }

        // Stand-in only: public here (protected in Unity) so that a host can read the selection state.
        public bool hasSelection { get; private set; }

        public virtual bool IsInteractable()
        {
            if (!m_Interactable)
                return false;
            foreach (var group in GetComponentsInParent<CanvasGroup>())
                if (group.enabled && !group.interactable)
                    return false;
            return true;
        }

        public virtual void Select()
        {
            if (EventSystem.current == null || EventSystem.current.alreadySelecting)
                return;
            EventSystem.current.SetSelectedGameObject(gameObject);
        }

        public virtual void OnSelect(BaseEventData eventData) => hasSelection = true;

        public virtual void OnDeselect(BaseEventData eventData) => hasSelection = false;

        protected override void OnDisable()
        {
            hasSelection = false;
            base.OnDisable();
        }
    }
}
