/*
 * Explode turns on the blast collider and launches the head rigidbody from a fixed local offset,
 * with the configured velocity and a spin of 10. Ten seconds later, physics and the collider are
 * switched off, and the head stays where it came to rest.
 */
using System.Collections;
using UnityEngine;

public class CharacterExplosion : MonoBehaviour
{
    [SerializeField] private Collider2D explosionCollision;
    [SerializeField] private Rigidbody2D head;
    [SerializeField] private Vector2 headVelocity;

    public void Explode()
    {
        explosionCollision.enabled = true;
        head.transform.localPosition = new Vector2(0f, 0.025f);
        head.simulated = true;
        head.velocity = headVelocity;
        head.angularVelocity = 10f;
        StartCoroutine(StopSimulating());
    }

    IEnumerator StopSimulating()
    {
        yield return new WaitForSeconds(10f);
        head.simulated = false;
        explosionCollision.enabled = false;
    }
}
