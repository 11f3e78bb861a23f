/*
 * Records an object's parent, local position and facing when it wakes. ResetObject later puts it
 * back under that parent and position and turns off its Rigidbody2D simulation.
 */
using UnityEngine;

public class HeldObjectBehavior : MonoBehaviour
{
    Vector2 startPos;
    bool startDirection;
    Transform startParent;
    SpriteRenderer spriteRenderer;
    Rigidbody2D rigidBody;

    private void Awake()
    {
        startPos = transform.localPosition;
        startParent = transform.parent;
        spriteRenderer = GetComponent<SpriteRenderer>();
        rigidBody = GetComponent<Rigidbody2D>();
        // Only an exact x scale of 1 counts as facing right. For example, 2 or -1 both restore as
        // (-1, 1, 1), and any other scale magnitude is lost on reset.
        startDirection = transform.localScale.x == 1;
    }

    public void ResetObject()
    {
        transform.parent = startParent;
        transform.localPosition = startPos;
        if (rigidBody != null)
        {
            rigidBody.simulated = false;
        }

        if (startDirection)
        {
            transform.localScale = Vector3.one;
        }
        else
        {
            transform.localScale = new Vector3(-1, 1, 1);
        }
    }
}
