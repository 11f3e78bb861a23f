/*
 * Keeps three things in step: each item's Dialogue System Count field, a comma-joined "Inventory"
 * Lua variable, and a row of ItemBehavior slots. Awake builds the list from database items whose
 * Count is above zero. GetItem and UseItem change Count by one, update the list and the Lua
 * string, and open or close one slot. When the time period changes, VerifyInventory logs quest
 * states and then rebuilds the slots from the Lua string after 0.1 s.
 */
using DG.Tweening;
using PixelCrushers.DialogueSystem;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class InventoryBehavior : MonoBehaviour
{
    [SerializeField] private ItemSpriteArray itemSprites;

    /// <summary>
    /// Item names in pickup order; a name appears once per held copy, and Remove drops only the
    /// first match.
    /// </summary>
    private List<string> myInventory = new List<string>();

    private ItemBehavior[] itemBehaviors;

    [SerializeField] private VoidEventChannel timePeriodChanged;

    private string soda;

    /// <summary>
    /// Holds the last item picked up whose name contains "Soda"; UseSoda consumes that item.
    /// </summary>
    public string Soda { get { return soda; } set { soda = value; } }

    private void OnEnable()
    {
        // Subscribed only while enabled and removed in OnDisable, so a disabled inventory ignores
        // period changes.
        timePeriodChanged.OnEventRaised += VerifyInventory;
    }

    private void OnDisable()
    {
        timePeriodChanged.OnEventRaised -= VerifyInventory;
        
    }

    private void Awake()
    {
        // Inactive children are included because empty slots sit inactive.
        itemBehaviors = GetComponentsInChildren<ItemBehavior>(true);
        foreach (Item item in DialogueManager.masterDatabase.items)
        {
            if (item.IsItem && item.LookupInt("Count") > 0)
            {
                myInventory.Add(item.Name);
            }
        }
        // For example, a held Burger and Crown give "Burger,Crown".
        DialogueLua.SetVariable("Inventory", string.Join(",", myInventory.ToArray()));

    }
    public void VerifyInventory()
    {

        foreach(Item item in DialogueManager.masterDatabase.items)
        {
            // Non-item database entries are treated as quests. Those whose state or entry states
            // are not Active are only printed; nothing is changed.
            if (!item.IsItem) {
                if(QuestLog.GetQuestState(item.Name) != QuestState.Active)
                {
                    print("Quest " + item.Name + " is active");
                }
                if (QuestLog.GetQuestEntryCount(item.Name) > 0)
                {
                    int entries = QuestLog.GetQuestEntryCount(item.Name);
                    for (int j = 0; j < entries; j++)
                    {
                        if (QuestLog.GetQuestEntryState(item.Name, j) != QuestState.Active)
                        {
                            print("quest entry " + item.Name + " " +j + " is active");
                        }
                    }

                }
            }
                
        }

        // The rebuild runs in a coroutine so it reads the Inventory variable 0.1 s after the event
        // rather than at once.
        StartCoroutine(DelayRefreshInventory());
    }

    private IEnumerator DelayRefreshInventory()
    {
        yield return new WaitForSeconds(0.1f);

        ClearInventory();
        string inventory = DialogueLua.GetVariable("Inventory").asString;
        // "None" or an empty string leaves every slot hidden and the list empty.
        if (inventory != "None" && inventory != "")
        {
            SetInventory(inventory.Split(","));
        }
    }

    private void SetInventory(string[] myItems)
    {
        
        // Only as many names as there are slots are shown and re-added. Five names with four slots
        // give four shown slots, and myInventory holds four.
        for (int i = 0; i < itemBehaviors.Length; i++)
        {
            
            if (i < myItems.Length)
            {
                myInventory.Add(myItems[i]);
                itemBehaviors[i].gameObject.SetActive(true);
                itemBehaviors[i].SetItem(myItems[i], itemSprites.GetSprite(myItems[i]));
            }
            else
            {
                itemBehaviors[i].gameObject.SetActive(false);
            }
        }
    }

    private void ClearInventory()
    {
        myInventory.Clear();
        for (int i =0; i<itemBehaviors.Length;i++)
        {
            itemBehaviors[i].gameObject.SetActive(false);
        }
    }

    public void GetItem(string itemName)
    {
        GetItem(itemName, true, true);
    }

    /// <summary>
    /// With increment false, only a slot is opened and the count and Lua string stay the same. The
    /// public overload always increments and plays the sound.
    /// </summary>
    private void GetItem(string itemName, bool playSound = true, bool increment = true)
    {
        if (itemName.Contains("Soda"))
        {
            Soda = itemName;
        }
        if (increment)
        {
            int count = DialogueLua.GetItemField(itemName, "Count").asInt + 1;
            DialogueLua.SetItemField(itemName, "Count", count);
            myInventory.Add(itemName);
            DialogueLua.SetVariable("Inventory", string.Join(",", myInventory.ToArray()));
        }

        // The item goes into the first inactive slot. If none is free, the count still rises but
        // nothing is shown.
        foreach (ItemBehavior item in itemBehaviors)
        {
            if (!item.gameObject.activeSelf)
            {
                item.gameObject.SetActive(true);
                item.SetItem(itemName, itemSprites.GetSprite(itemName));
                break;

            }
        }
        
        if (playSound)
        {
            SFXManager.instance.PlayGetItem();

        }
        
        
    }

    private void PrintInventory()
    {
        foreach (Item item in DialogueManager.masterDatabase.items)
        {
            if (item.IsItem)
            {
                print(item.Name + " " + DialogueLua.GetItemField(item.Name, "Count").asInt.ToString());
            }
        }
    }

    public void UseItem(string itemName)
    {
        UseItem(itemName, true);
    }

    /// <summary>
    /// Uses three Burgers half a second apart, each with its own sound.
    /// </summary>
    private IEnumerator DelayUseBurger()
    {
        UseItem("Burger");
        yield return new WaitForSeconds(0.5f);
        UseItem("Burger");
        yield return new WaitForSeconds(0.5f);
        UseItem("Burger");
    }

    private void UseSoda()
    {
        UseItem(Soda);
    }

    /// <summary>
    /// Closes every slot visually but leaves Counts, the list and the Lua string as they are.
    /// </summary>
    public void ClearItems()
    {
        foreach (ItemBehavior item in itemBehaviors)
        {
            item.HideItem();
            StartCoroutine(SetInactiveOnClose(item));

        }
    }

    public void UseItem(string itemName, bool playSound = true)
    {
        // A Count of 0 would become -1, so the call returns without touching anything, including
        // the sound.
        int count = DialogueLua.GetItemField(itemName, "Count").asInt - 1;
        if(count < 0)
        {
            return;
        }
        DialogueLua.SetItemField(itemName, "Count", count);
        myInventory.Remove(itemName);
        DialogueLua.SetVariable("Inventory", string.Join(",", myInventory.ToArray()));
        // Closes the first active slot holding this name. It is deactivated after 0.2 s so the
        // Close animation can play.
        foreach (ItemBehavior item in itemBehaviors)
        {
            if(item.gameObject.activeSelf && item.GetItem() == itemName)
            {
                item.HideItem();
                StartCoroutine(SetInactiveOnClose(item));
                break;
            }
        }
        if (playSound)
        {
            SFXManager.instance.PlayUseItem();
        }

        
    }

    /// <summary>
    /// Takes the red bouquet if held; otherwise it takes the blue one and sets the blue-flowers
    /// flag. Then it takes the crown and the first slotted item whose name contains "Goo".
    /// </summary>
    private void TakeLearProps()
    {
        if (HasItem("BouquetRed"))
        {
            UseItem("BouquetRed");
        }
        else
        {
            UseItem("BouquetBlue");
            DialogueLua.SetVariable("NPC.CindyBlueFlowers", true);
        }
        UseItem("Crown");
        foreach (ItemBehavior item in itemBehaviors)
        {
            if (item.GetItem().Contains("Goo"))
            {
                UseItem(item.GetItem());
                return;
            }
        }
    }

    private bool HasItem(string itemName)
    {
        return DialogueLua.GetItemField(itemName, "Count").asInt > 0;
    }

    /// <summary>
    /// The 0.2 s delay matches the slot's Close animation before the object is hidden.
    /// </summary>
    private IEnumerator SetInactiveOnClose(ItemBehavior item)
    {
        yield return new WaitForSeconds(0.2f);
        item.gameObject.SetActive(false);
    }



}
