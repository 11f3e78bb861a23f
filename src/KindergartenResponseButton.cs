using PixelCrushers.DialogueSystem;
using PixelCrushers.DialogueSystem.Wrappers;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Response button that adds an apple icon, an item icon and hover selection to the standard
/// dialogue response button.
/// </summary>
public class KindergartenResponseButton : StandardUIResponseButton, IPointerEnterHandler, IDeselectHandler, IPointerExitHandler
{
    [SerializeField] VoidEventChannel eatApple;

    [SerializeField] Image AppleIcon;

    [SerializeField] Image ItemIcon;
    [SerializeField] ItemSpriteArray itemSprites;

    /// <summary>
    /// Only PlayPop checks this flag. OnSelect plays the pop sound regardless.
    /// </summary>
    bool pops;

    [SerializeField] KindergartenConversationControl kcc;

    public void SetPops(bool shouldPop) 
    {
        pops = shouldPop;
    }

    public void SetApple(bool usesApple) 
    {
        AppleIcon.enabled = usesApple;
    }

    public void SetItemIcon(string itemName)
    {
        // A null or empty name, or a name with no sprite, hides the icon instead of showing a
        // stale one.
        Sprite sprite = null;
        if (!string.IsNullOrEmpty(itemName)) 
        { 
            sprite = itemSprites.GetSprite(itemName);
        }

        if(sprite == null)
        {
            ItemIcon.enabled = false;
        }
        else 
        {
            ItemIcon.enabled = true;
            ItemIcon.sprite = sprite;
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        // Hovering moves the selection here, so mouse and keyboard share one highlight. The
        // EventSystem rejects SetSelectedGameObject while another selection change is running.
        if (!EventSystem.current.alreadySelecting && (EventSystem.current.currentSelectedGameObject != gameObject))
        {
            EventSystem.current.SetSelectedGameObject(this.gameObject);
        }
    }

    public void OnSelect()
    {
        SFXManager.instance.PlayButtonPop();
    }

    public void OnDeselect(BaseEventData eventData)
    {
        // Forces the Selectable out of its hover look when focus moves away, even though the
        // pointer has not left.
        GetComponent<Selectable>().OnPointerExit(null);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (EventSystem.current.currentSelectedGameObject == gameObject)
        {
            // Selection should stay with us until the user makes a new selection.
        }
        else
        {
            // User has selected another element. It's already done so, so don't override it.
        }
    }

    public void PlayPop() 
    {
        if (pops)
        {
            SFXManager.instance.PlayButtonPop();
        }
    }

    public override void OnClick()
    {
        // While skipAll is set a click does nothing: no response is chosen, no sound plays and no
        // apple is eaten.
        if(kcc.skipAll == false) 
        {
            base.OnClick();
            SFXManager.instance.PlayConfirm();

            // The apple icon's visibility is the only record that this response uses an apple.
            if (AppleIcon.enabled)
            {
                eatApple.RaiseEvent();
            }
        }
            
    }
}
