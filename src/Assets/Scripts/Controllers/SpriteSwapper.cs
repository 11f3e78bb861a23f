using UnityEngine;

public class SpriteSwapper : MonoBehaviour
{
    [SerializeField] private Sprite[] sprites;

    public void SetSprite(int x)
    {
        GetComponent<SpriteRenderer>().sprite = sprites[x];
    }
}
