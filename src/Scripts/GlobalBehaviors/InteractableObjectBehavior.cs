/*
 * Shows or hides a scene object by switching its SpriteRenderer and all of its Collider2D
 * components together, and swaps its sprite or sorting order on request. Components are fetched
 * lazily on first use, not in Awake, and the string overloads turn text arguments into the bool
 * and int forms.
 */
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
    /// <summary>
    /// Filled by GetObjectComponents together with myRenderer; both stay null until the first call
    /// that needs them.
    /// </summary>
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

    public void HideOtherRenderer(string objectName)
    {
        GameObject.Find(objectName).GetComponent<SpriteRenderer>().enabled = false;
    }

    public void SetInteractableObject(bool active)
    {
        if (!myRenderer)
        {
            GetObjectComponents();
        }

        myRenderer.enabled = active;

        foreach (Collider2D myCollider in myColliders)
        {
            myCollider.enabled = active;
        }
    }

    /// <summary>
    /// Only the exact text "true" enables; any other value, including "True", disables.
    /// </summary>
    private void SetInteractableObject(string active)
    {
        SetInteractableObject(active == "true");
    }

    /// <summary>
    /// The index must lie within alternateSprites; the string overload's int.Parse throws on
    /// non-numeric text.
    /// </summary>
    public void SetSprite(int index)
    {
        if (!myRenderer)
        {
            GetObjectComponents();
        }

        myRenderer.sprite = alternateSprites[index];
    }

    public void SetSpriteLayer(int order)
    {
        if (!myRenderer)
        {
            GetObjectComponents();
        }

        myRenderer.sortingOrder = order;
    }

    private void SetSprite(string index)
    {
        SetSprite(int.Parse(index));
    }

    /// <summary>
    /// Switches the colliders alone and leaves the renderer as it is, with the same exact-"true"
    /// rule as SetInteractableObject(string).
    /// </summary>
    private void SetCollider(string active)
    {
        if (myColliders == null)
        {
            GetObjectComponents();
        }

        foreach (Collider2D myCollider in myColliders)
        {
            myCollider.enabled = (active == "true");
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
