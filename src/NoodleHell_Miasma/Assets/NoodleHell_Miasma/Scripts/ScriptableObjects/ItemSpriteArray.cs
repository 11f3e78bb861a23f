using UnityEngine;

[CreateAssetMenu(menuName = "ScriptableObjects/Data/Sprite Array")]
public class ItemSpriteArray : ScriptableObject
{
    [SerializeField] private Sprite[] sprites;

    public Sprite GetSprite(string name)
    {
        foreach(Sprite i in sprites)
        {
            if(i.name == name)
            {
                return i;
            }
        }
        Debug.Log("Could not find sprite " + name);
        return null;
    }
}
