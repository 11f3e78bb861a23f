/*
 * Exposes animator triggers, environment sounds and NPC animations as single-string calls. The
 * Animator is cached in Awake, so SetAnimatorTrigger needs Awake to have run first.
 */
using UnityEngine;

public class BasicAnimatorBehavior : MonoBehaviour
{
    protected Animator mAnimator;

    void Awake()
    {
        mAnimator = GetComponent<Animator>();
    }
    public void SetAnimatorTrigger(string trigger)
    {
        mAnimator.SetTrigger(trigger);
    }
    public void PlaySFX(string sfxName)
    {
        SFXManager.instance.PlayEnvironmentSFX(sfxName, 5);
    }
    public void PlayAnimOnNPC(string npc, string anim)
    {
        NPCManager.Instance.GetNPC(npc).SetAnimatorTrigger(anim);
    }
}
