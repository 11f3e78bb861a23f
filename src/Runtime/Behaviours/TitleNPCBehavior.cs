/*
 * Places a title-screen character at one of several start points. For the "Kid_Idle" clip, it
 * starts the idle at a random point so several kids do not move in step.
 */
using UnityEngine;

public class TitleNPCBehavior : MonoBehaviour
{
    [SerializeField]
    private Transform[] startPoints;

    private string[] overrideAnims;

    [SerializeField]
    private Animator animator;

    private void Awake()
    {
        if (animator.GetCurrentAnimatorClipInfo(0)[0].clip.name == "Kid_Idle")
            animator.Play("Idle", 0, Random.Range(0f, 1f));
    }

    public void SetToStartPoint(int index)
    {
        // A null slot parks the character at (0,10), but the index must still be inside the array.
        if (startPoints[index] != null)
            transform.position = startPoints[index].position;
        else
            transform.position = new Vector2(0, 10);

        if (overrideAnims != null)
            animator.SetTrigger(overrideAnims[index]);
    }
}
