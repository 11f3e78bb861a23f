using UnityEngine;
using PixelCrushers.DialogueSystem;

/// <summary>
/// Used for general objects in the Kindergarten that can be enabled or disabled throughout the game.
/// Doors, gates, small objects can use this.
/// </summary>
[RequireComponent(typeof(Usable))]
[RequireComponent(typeof(DialogueSystemTrigger))]
[RequireComponent(typeof(KindergartenDialogueActor))]

public class InteractableObjectBehavior : MonoBehaviour, IInteractable
{
    private Collider2D[] myColliders;
    private SpriteRenderer myRenderer;
    [SerializeField] private Sprite[] alternateSprites;

    private void GetObjectComponents()
    {
        myRenderer = GetComponent<SpriteRenderer>();
        myColliders = GetComponents<Collider2D>();
    }

    public void DisableObject()
    {
        SetInteractableObject(false);
    }

    public void EnableObject()
    {
        SetInteractableObject(true);
    }

    public void HideOtherRenderer(string x)
    {
        GameObject.Find(x).GetComponent<SpriteRenderer>().enabled = false;
    }

    public void SetInteractableObject(bool x)
    {
        if (!myRenderer)
        {
            GetObjectComponents();
        }

        myRenderer.enabled = x;

        foreach (Collider2D c in myColliders)
        {
            c.enabled = x;
        }
    }

    private void SetInteractableObject(string x)
    {
        SetInteractableObject(x == "true");
    }

    public void SetSprite(int x)
    {
        if (!myRenderer)
        {
            GetObjectComponents();
        }

        myRenderer.sprite = alternateSprites[x];
    }

    public void SetSpriteLayer(int x)
    {
        if (!myRenderer)
        {
            GetObjectComponents();
        }

        myRenderer.sortingOrder = x;
    }

    private void SetSprite(string x)
    {
        SetSprite(int.Parse(x));
    }

    private void SetCollider(string x)
    {
        if (myColliders == null)
        {
            GetObjectComponents();
        }

        foreach (Collider2D c in myColliders)
        {
            c.enabled = (x == "true");
        }
    }

    /// <summary>
    /// Looks like NPC, acts like NPC, but isn't an NPC.
    /// </summary>
    public bool IsNPC()
    {
        return false;
    }
}
