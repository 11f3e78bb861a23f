using System.Collections.Generic;
using UnityEngine;
using Sirenix.OdinInspector;

[CreateAssetMenu(menuName = "ScriptableObjects/UI/Inventory")]
public class InventorySO : SerializedScriptableObject
{
    //If you need this one day just make it an inventory object.
    //Actually I really dont know why I built inventory as a separate 
    //Crap then just made it not type independent lmao.
    private List<string> items = new List<string>();

    [SerializeField] private VoidEventChannel ItemsUpdated;

    public void AddItem(string item)
    {
        //Assume all items are different and are not
        //Pickupable types. 
        items.Add(item);
        ItemsUpdated.RaiseEvent();
    }

    public void RemoveItem(string item)
    {
        // Removes only the first copy, and raises ItemsUpdated even when nothing was removed.
        items.Remove(item);
        ItemsUpdated.RaiseEvent();
    }

    private void TestPrint()
    {
        Debug.Log("so worked");
        return;
    }
}
