// Stand-in for Unity UI's Selectable and Button (UnityEngine.UI).
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : MonoBehaviour, IPointerExitHandler
    {
        public bool interactable = true;

        public virtual bool IsInteractable() { return interactable; }

        public virtual void OnPointerExit(PointerEventData eventData) { }
    }

    public class Button : Selectable
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        // A click (pointer or submit) presses the button when it is active and interactable.
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            // Unlike Unity's Button, any pointer button presses it.
            if (isActiveAndEnabled && IsInteractable()) onClick.Invoke();
        }
    }
}
