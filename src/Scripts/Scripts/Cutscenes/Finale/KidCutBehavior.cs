/*
 * Runs a two-piece body that falls apart. It listens to restartCalled while enabled, and
 * unsubscribing in OnDisable stops a disabled object from being reset. PositionToPlayer moves the
 * body onto the player, FallApart hands both halves to physics and starts their particles, and
 * ResetBody undoes all of it.
 */
using UnityEngine;

public class KidCutBehavior : MonoBehaviour
{
    [SerializeField] private Rigidbody2D rbL;
    [SerializeField] private Rigidbody2D rbR;
    [SerializeField] private Transform left;
    [SerializeField] private Transform right;
    [SerializeField] private VoidEventChannel restartCalled;
    [SerializeField] private ParticleSystem leftP;
    [SerializeField] private ParticleSystem rightP;
    [SerializeField] private SpriteRenderer shadow;


    private void OnEnable()
    {
        restartCalled.OnEventRaised += ResetBody;
    }

    private void OnDisable()
    {
        restartCalled.OnEventRaised -= ResetBody;
    }

    private void ResetBody()
    {
        // Physics is switched off before the halves are repositioned, so gravity cannot move them
        // away from their rest offsets.
        rbL.simulated = false;
        rbR.simulated = false;
        left.localPosition = new Vector3(-0.050f, 0.0503f, 0);
        right.localPosition = new Vector3(0.02f, 0.0503f, 0);
        right.localRotation = Quaternion.identity;
        left.localRotation = Quaternion.identity;
        transform.position = new Vector3(0, 5f, 0);
        // Stop halts new emission and Clear removes particles already emitted, so none linger
        // after the reset.
        leftP.Stop();
        rightP.Stop();
        leftP.Clear();
        rightP.Clear();
        shadow.enabled = false;
    }

    public void PositionToPlayer()
    {
        transform.position = NPCManager.Instance.GetPlayerPosition();
        // Negates the player's x scale, so a player with scale 1 gives this body -1 and the
        // reverse.
        transform.localScale = new Vector3(-NPCManager.Instance.GetPlayerController().transform.localScale.x, 1, 1);
        shadow.enabled = true;
    }

    public void FallApart()
    {
        rbL.simulated = true;
        rbR.simulated = true;
        leftP.Play();
        rightP.Play();
        shadow.enabled = false;
    }


}
