/*
 * Finds a sprite by its asset name with a linear scan of the Inspector-assigned array; the first
 * match wins.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "ScriptableObjects/Data/Sprite Array")]
public class ItemSpriteArray : ScriptableObject
{
    [SerializeField] private Sprite[] sprites;

    public Sprite GetSprite(string name)
    {
        foreach(Sprite sprite in sprites)
        {
            if(sprite.name == name)
            {
                return sprite;
            }
        }
        // When nothing matches, it logs and returns null.
        Debug.Log("Could not find sprite " + name);
        return null;
    }
}
