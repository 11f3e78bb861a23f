/*
 * Represents one inventory slot. It stores its item name, shows the item's sprite, and fires the
 * Open or Close animator trigger; "None" marks an empty slot.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class ItemBehavior : MonoBehaviour
{
    [SerializeField] private Image itemImage;

    [SerializeField] private Animator animator;

    private string myItem = "None";
    public void SetItem(string itemName, Sprite sprite)
    {
        myItem = itemName;
        itemImage.sprite = sprite;
        animator.SetTrigger("Open");
    }

    public void HideItem()
    {
        animator.SetTrigger("Close");
        myItem = "None";
    }

    public string GetItem()
    {
        return myItem;
    }
}
