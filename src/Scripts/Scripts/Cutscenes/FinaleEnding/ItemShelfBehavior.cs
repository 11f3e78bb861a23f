/*
 * Shows each item sprite white when the matching save unlock is set and black otherwise.
 * DarkenItem and LightenItem apply the same colors to one index.
 */
using UnityEngine;

public class ItemShelfBehavior : MonoBehaviour
{
    [SerializeField] private SpriteRenderer[] itemSprites;

    public void InitializeItems(SaveData saveData)
    {
        for (int i = 0; i < itemSprites.Length; i++)
        {
             // Index i of itemSprites pairs with saveData.unlocks[i], so unlocks needs at least as
             // many entries as there are sprites.
             if (saveData.unlocks[i]) { itemSprites[i].color = Color.white; }
                else { itemSprites[i].color = Color.black; }
        }
    }

    public void DarkenItem(int itemIndex)
    {
        itemSprites[itemIndex].color = Color.black;
    }

    public void LightenItem(int itemIndex)
    {
        itemSprites[itemIndex].color = Color.white;
    }
}
