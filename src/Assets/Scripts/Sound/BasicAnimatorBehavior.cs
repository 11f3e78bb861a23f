using UnityEngine;

public class BasicAnimatorBehavior : MonoBehaviour
{
    protected Animator mAnimator;

    void Awake()
    {
        mAnimator = GetComponent<Animator>();
    }
    public void SetAnimatorTrigger(string x)
    {
        mAnimator.SetTrigger(x);
    }
    public void PlaySFX(string x)
    {
        SFXManager.instance.PlayEnvironmentSFX(x, 5);
    }
    public void PlayAnimOnNPC(string npc, string anim)
    {
        NPCManager.Instance.GetNPC(npc).SetAnimatorTrigger(anim);
    }
}
