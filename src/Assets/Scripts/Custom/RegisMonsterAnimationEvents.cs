using UnityEngine;

public class RegisMonsterAnimationEvents : AnimationEvents
{
    [SerializeField] private LindaKaijuBehavior kaiju;
    [SerializeField] private SpriteRenderer armLeft;

    public void StabLinda(){//Regis chainsaw stab, animation event
        kaiju.GetStabbed();
        SFXManager.instance.PlayEnvironmentSFX("GoreSplat2");
    }

    public void SetArmLeftMask(int visibleOutsideMask){//so that the chainsaw shows in the right place
        // Only the value 1 turns on VisibleOutsideMask. Any other value clears masking on the arm.
        if(visibleOutsideMask == 1){
            armLeft.maskInteraction = SpriteMaskInteraction.VisibleOutsideMask;
        }
        else{
            armLeft.maskInteraction = SpriteMaskInteraction.None;
        }
    }
}
