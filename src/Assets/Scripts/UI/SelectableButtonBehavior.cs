/*
 * Makes hovering the mouse select a button in the event system, so that hover and keyboard or
 * controller navigation share one highlight. Leaving the button clears the selection if this
 * button holds it, and losing selection also drops the button's hover state.
 */
using DG.Tweening;
using UnityEngine.UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class SelectableButtonBehavior : MonoBehaviour, IPointerEnterHandler, IDeselectHandler, IPointerExitHandler
{
    public void OnPointerEnter(PointerEventData eventData)
    {
        // Skipped while the event system is already in the middle of a selection change, or when
        // this object is already selected.
        if (!EventSystem.current.alreadySelecting && EventSystem.current.currentSelectedGameObject != this.gameObject)
        {
      
            EventSystem.current.SetSelectedGameObject(this.gameObject);
        }


    }

    public void OnDeselect(BaseEventData eventData)
    {
        GetComponent<Selectable>().OnPointerExit(null);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (EventSystem.current.currentSelectedGameObject == this.gameObject)
        {

            EventSystem.current.SetSelectedGameObject(null);

        }
    }

    public void PlayPop()
    {
        SFXManager.instance.PlayButtonPop();
    }
}
