/*
 * Response menu panel that hides the whole menu when a response's destination entry has no Menu
 * Text. Otherwise it shows the menu and sets the button's pop effect, apple marker and item icon
 * from that entry's fields.
 */
using PixelCrushers.DialogueSystem;
using PixelCrushers.DialogueSystem.Wrappers;
using UnityEngine;
using UnityEngine.UI;

public class KindergartenMenuPanel : StandardUIMenuPanel
{
    CanvasGroup menuGroup;

    public override void Awake()
    {
        base.Awake();
        menuGroup = GetComponent<CanvasGroup>();
    }

    protected override void SetResponseButton(StandardUIResponseButton button, Response response, Transform target, int buttonNumber)
    {
        base.SetResponseButton(button, response, target, buttonNumber);
        // The as cast yields null for buttons of other types, so those get only the base setup and
        // the menu visibility change.
        var kindergartenResponseButton = (button as KindergartenResponseButton);

        if (string.IsNullOrEmpty(Field.LookupValue(response.destinationEntry.fields, "Menu Text")))
        {
            menuGroup.alpha = 0;
            menuGroup.blocksRaycasts = false;

            if (kindergartenResponseButton != null)
            {
                kindergartenResponseButton.SetPops(false);
                kindergartenResponseButton.SetApple(false);
            }
        }
        else
        {
            menuGroup.alpha = 1;
            menuGroup.blocksRaycasts = true;

            if (kindergartenResponseButton != null)
            {
                kindergartenResponseButton.SetPops(true);
                kindergartenResponseButton.SetApple(Field.LookupBool(response.destinationEntry.fields, "UsesApple"));
                string item = Field.LookupValue(response.destinationEntry.fields, "ItemToUse");
                // Any item name containing Soda is replaced with the inventory's current Soda
                // value before the icon is set.
                if(item != null && item.Contains("Soda")) 
                {
                    item = FindAnyObjectByType<InventoryBehavior>().Soda;
                }

                kindergartenResponseButton.SetItemIcon(item);
            }
        }
    }
}
