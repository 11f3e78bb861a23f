/*
 * Lets the player choose up to four of eight unlockable items. Each slot is white when the item is
 * unlocked and not held, and black when it is held or locked. A click moves an item between the
 * slot and the inventory through InventoryBehavior, and mirrors the change on the
 * ItemShelfBehavior shelf. Slot indexes map to item names through the slot sprite's GameObject
 * name. The remaining count limits how many items can be held at once.
 */
using PixelCrushers;
using PixelCrushers.DialogueSystem;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class ItemSelectPanel : UIPanel
{
    private InventoryBehavior inventory;

    private ItemShelfBehavior shelf;

    [SerializeField] private TMP_Text remainingText;

    [SerializeField] private Image[] itemSprites;

    [SerializeField] private TextTable unlockedItemsTable;

    [SerializeField] private TMP_Text toolTip;

    [SerializeField] private TMP_Text questionText;

    /// <summary>
    /// Picks still free. InitializePanel resets it to 4, taking an item lowers it, and returning an
    /// item raises it.
    /// </summary>
    private int remaining = 4;

    /// <summary>
    /// Per-slot unlock flags copied from save data, indexed like itemSprites; only these eight
    /// entries are read.
    /// </summary>
    private bool[] unlocks = new bool[8];
    private void Awake()
    {
        inventory = FindAnyObjectByType<InventoryBehavior>();
        shelf = FindAnyObjectByType<ItemShelfBehavior>();
    }
    public void InitializePanel()
    {
        // The Lua flag makes setup run once. Later calls return early, so held items, colours and
        // the remaining count are not reset.
        if(DialogueLua.GetVariable("Master.InitItems").asBool)
        {
            return;
        }
        DialogueLua.SetVariable("Master.InitItems", true);
        remaining = 4;
        SaveData saveData = EnvironmentManager.Instance.GetSaveData();
        UpdateRemaining();
        for (int i = 0; i < 8; i ++)
        {
            if(saveData.unlocks[i])
            {
                itemSprites[i].color = Color.white;
                unlocks[i] = true;
            }
            else
            {
                unlocks[i] = false;
                itemSprites[i].color = Color.black;
            }
        }
    }

    public void SubmitItem(int itemIndex)
    {
        if(!unlocks[itemIndex])
        {
            return;
        }
        string itemString = ItemIntToString(itemIndex);

        // A Count of 1 means the item is already held, so the click returns it; any other Count
        // takes a pick.
        if (DialogueLua.GetItemField(itemString, "Count").asInt == 1)
        {
            inventory.UseItem(itemString);
            SetItemColor(itemIndex, true);
            remaining++;
            UpdateRemaining();
        }
        else if (remaining > 0)
        {
            inventory.GetItem(itemString);
            SetItemColor(itemIndex, false);
            remaining--;
            UpdateRemaining();
        }
        else
        {
            // No picks are left, so the counter flashes and the fail sound plays.
            FlashRed();
        }
    }

    private void UpdateRemaining()
    {
        // Killing the running scale tween keeps rapid clicks from stacking. The pulse grows to 1.3
        // and back in two 0.2 s yoyo loops.
        remainingText.transform.DOKill();
        remainingText.text = remaining.ToString();
        remainingText.transform.DOScale(new Vector3(1.3f, 1.3f, 1), 0.2f).SetLoops(2, LoopType.Yoyo);
    }

    private void FlashRed()
    {
        remainingText.DOKill();
        remainingText.color = Color.black;
        remainingText.DOColor(Color.red, 0.2f).SetLoops(2,LoopType.Yoyo);
        SFXManager.instance.PlayFailed();
    }

    private string ItemIntToString(int itemIndex)
    {
        // The slot object's name must match the Dialogue System item name and the text table field
        // used for its tooltip.
        return itemSprites[itemIndex].transform.name;
    }

    /// <summary>
    /// Locked slots hide the tooltip and show the question text; unlocked slots show the table's
    /// description instead.
    /// </summary>
    public void SelectItem(int itemIndex)
    {
        if(!unlocks[itemIndex])
        {
            toolTip.enabled = false;
            questionText.enabled = true;
        }
        else
        {
            toolTip.enabled = true;
            toolTip.text = unlockedItemsTable.GetFieldText(ItemIntToString(itemIndex));
            questionText.enabled = false;
        }
    }

    private void SetItemColor(int itemIndex, bool lighten)
    {
        if(lighten)
        {
            itemSprites[itemIndex].color = Color.white;
            shelf.LightenItem(itemIndex);
        }
        else
        {
            itemSprites[itemIndex].color = Color.black;
            shelf.DarkenItem(itemIndex);
        }
    }
}
