// Stand-in for UnityEngine.EventSystems.EventSystem (Unity UI): the current selection, with
// OnDeselect and OnSelect sent as Unity sends them; RaycastAll reports the UI graphics under the pointer.
using System;
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> systems = new List<EventSystem>();
        GameObject m_CurrentSelected;
        bool m_SelectionGuard;

        public static EventSystem current
        {
            get => systems.Count > 0 ? systems[0] : null;
            set
            {
                if (systems.Remove(value))
                    systems.Insert(0, value);
            }
        }

        public bool alreadySelecting => m_SelectionGuard;

        protected override void OnEnable()
        {
            base.OnEnable();
            systems.Add(this);
        }

        protected override void OnDisable()
        {
            systems.Remove(this);
            base.OnDisable();
        }

        public void SetSelectedGameObject(GameObject selected) => SetSelectedGameObject(selected, new BaseEventData(this));

        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (m_SelectionGuard)
            {
                Debug.LogError("Attempting to select " + selected + "while already selecting an object.");
                return;
            }

            m_SelectionGuard = true;
            if (selected == m_CurrentSelected)
            {
                m_SelectionGuard = false;
                return;
            }

            Execute<IDeselectHandler>(m_CurrentSelected, h => h.OnDeselect(pointer));
            m_CurrentSelected = selected;
            Execute<ISelectHandler>(selected, h => h.OnSelect(pointer));
            m_SelectionGuard = false;
        }

        // The live graphics whose rect holds the position: on a screen-space canvas a RectTransform's
        // world position is in pixels, as the pointer's is.
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            // Unlike Unity, which asks each raycaster and sorts hits nearest first, this checks
            // every active Graphic in no set order, ignoring raycastTarget, rotation and scale.
            foreach (var graphic in FindObjectsOfType<Graphic>())
                if (graphic.rectTransform.rect.Contains(eventData.position - (Vector2)graphic.rectTransform.position))
                    raycastResults.Add(new RaycastResult { gameObject = graphic.gameObject });
        }

        static void Execute<T>(GameObject target, Action<T> handler) where T : IEventSystemHandler
        {
            if (target == null || !target.activeInHierarchy)
                return;
            foreach (var c in target.GetComponents<Component>())
                if (c is T h && (!(c is Behaviour b) || b.isActiveAndEnabled))
                {
                    try
                    {
                        handler(h);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
        }
    }
}
