/*
 * Puts one sprite from a serialized list onto this object's SpriteRenderer.
 */
using UnityEngine;

public class SpriteSwapper : MonoBehaviour
{
    [SerializeField] private Sprite[] sprites;

    public void SetSprite(int index)
    {
        GetComponent<SpriteRenderer>().sprite = sprites[index];
    }
}
