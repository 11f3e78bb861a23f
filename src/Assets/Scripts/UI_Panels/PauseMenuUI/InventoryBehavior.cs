using DG.Tweening;
using PixelCrushers.DialogueSystem;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class InventoryBehavior : MonoBehaviour
{
    [SerializeField] private ItemSpriteArray itemSprites;

    private List<string> myInventory = new List<string>();

    private ItemBehavior[] itemBehaviors;

    [SerializeField] private VoidEventChannel timePeriodChanged;

    private string soda;

    public string Soda { get { return soda; } set { soda = value; } }

    private void OnEnable()
    {
        timePeriodChanged.OnEventRaised += VerifyInventory;
    }

    private void OnDisable()
    {
        timePeriodChanged.OnEventRaised -= VerifyInventory;
        
    }

    private void Awake()
    {
        itemBehaviors = GetComponentsInChildren<ItemBehavior>(true);
        foreach (Item i in DialogueManager.masterDatabase.items)
        {
            if (i.IsItem && i.LookupInt("Count") > 0)
            {
                myInventory.Add(i.Name);
            }
        }
        DialogueLua.SetVariable("Inventory", string.Join(",", myInventory.ToArray()));

    }
    public void VerifyInventory()
    {

        foreach(Item i in DialogueManager.masterDatabase.items)
        {
            if (!i.IsItem) {
                if(QuestLog.GetQuestState(i.Name) != QuestState.Active)
                {
                    print("Quest " + i.Name + " is active");
                }
                if (QuestLog.GetQuestEntryCount(i.Name) > 0)
                {
                    int entries = QuestLog.GetQuestEntryCount(i.Name);
                    for (int j = 0; j < entries; j++)
                    {
                        if (QuestLog.GetQuestEntryState(i.Name, j) != QuestState.Active)
                        {
                            print("quest entry " + i.Name + " " +j + " is active");
                        }
                    }

                }
            }
                
        }

        StartCoroutine(DelayRefreshInventory());
    }

    private IEnumerator DelayRefreshInventory()
    {
        yield return new WaitForSeconds(0.1f);

        ClearInventory();
        string inventory = DialogueLua.GetVariable("Inventory").asString;
        if (inventory != "None" && inventory != "")
        {
            SetInventory(inventory.Split(","));
        }
    }

    private void SetInventory(string[] myItems)
    {
        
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

    public void GetItem(string s)
    {
        GetItem(s, true, true);
    }

    private void GetItem(string s, bool playSound = true, bool increment = true)
    {
        if (s.Contains("Soda"))
        {
            Soda = s;
        }
        if (increment)
        {
            int count = DialogueLua.GetItemField(s, "Count").asInt + 1;
            DialogueLua.SetItemField(s, "Count", count);
            myInventory.Add(s);
            DialogueLua.SetVariable("Inventory", string.Join(",", myInventory.ToArray()));
        }

        foreach (ItemBehavior item in itemBehaviors)
        {
            if (!item.gameObject.activeSelf)
            {
                item.gameObject.SetActive(true);
                item.SetItem(s, itemSprites.GetSprite(s));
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
        foreach (Item i in DialogueManager.masterDatabase.items)
        {
            if (i.IsItem)
            {
                print(i.Name + " " + DialogueLua.GetItemField(i.Name, "Count").asInt.ToString());
            }
        }
    }

    public void UseItem(string x)
    {
        UseItem(x, true);
    }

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

    public void ClearItems()
    {
        foreach (ItemBehavior g in itemBehaviors)
        {
            g.HideItem();
            StartCoroutine(SetInactiveOnClose(g));

        }
    }

    public void UseItem(string s, bool playSound = true)
    {
        int count = DialogueLua.GetItemField(s, "Count").asInt - 1;
        if(count < 0)
        {
            return;
        }
        DialogueLua.SetItemField(s, "Count", count);
        myInventory.Remove(s);
        DialogueLua.SetVariable("Inventory", string.Join(",", myInventory.ToArray()));
        foreach (ItemBehavior item in itemBehaviors)
        {
            if(item.gameObject.activeSelf && item.GetItem() == s)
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
        foreach (ItemBehavior i in itemBehaviors)
        {
            if (i.GetItem().Contains("Goo"))
            {
                UseItem(i.GetItem());
                return;
            }
        }
    }

    private bool HasItem(string s)
    {
        return DialogueLua.GetItemField(s, "Count").asInt > 0;
    }

    private IEnumerator SetInactiveOnClose(ItemBehavior ib)
    {
        yield return new WaitForSeconds(0.2f);
        ib.gameObject.SetActive(false);
    }



}
