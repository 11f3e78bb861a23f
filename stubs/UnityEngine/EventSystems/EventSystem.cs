// Stand-in for Unity's EventSystem, event data and handler interfaces (UnityEngine.EventSystems).
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }

    public class BaseEventData { }

    public class PointerEventData : BaseEventData { }

    public class EventSystem : MonoBehaviour
    {
        private static readonly List<EventSystem> systems = new List<EventSystem>();
        private GameObject selected;
        private bool selecting;

        // The first enabled EventSystem of the scene.
        public static EventSystem current
        {
            get
            {
                systems.RemoveAll(s => s == null);
                return systems.Count > 0 ? systems[0] : null;
            }
        }

        public GameObject currentSelectedGameObject { get { return selected; } }
        public bool alreadySelecting { get { return selecting; } }

        // The old selection gets OnDeselect (IDeselectHandler) before the new one is selected.
        public void SetSelectedGameObject(GameObject selected)
        {
            if (selecting)
            {
                Debug.LogError("Attempting to select " + selected + " while already selecting an object.");
                return;
            }
            if (selected == this.selected) return;
            selecting = true;
            try
            {
                GameObject old = this.selected;
                BaseEventData data = new BaseEventData();
                if (old != null)
                {
                    foreach (Component c in old.GetComponents<Component>())
                    {
                        IDeselectHandler h = c as IDeselectHandler;
                        Behaviour b = c as Behaviour;
                        if (h != null && (b == null || b.isActiveAndEnabled)) h.OnDeselect(data);
                    }
                }
                // Unlike Unity, the new selection gets no OnSelect call; only the old selection
                // hears of the change.
                this.selected = selected;
            }
            finally { selecting = false; }
        }

        private void OnEnable() { if (!systems.Contains(this)) systems.Add(this); }
        private void OnDisable() { systems.Remove(this); }
    }
}
