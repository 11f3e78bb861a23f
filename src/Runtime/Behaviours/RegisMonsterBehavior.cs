/*
 * Drives a boss creature through a scripted fight. HitByLaser, HitByLaserMole, RegisGoo1,
 * RegisGoo2 and GetBlasted react to story events with animator triggers, sounds, head sprites and
 * follow-up dialogue from Davey. HitByLaser picks its reaction from whichever "FinalLab3" quest
 * entry is active. Several sequences call environmentDataController.AddWait before a coroutine or
 * tween chain, and some call RemoveWait when the chain ends. ResetCreature restores the creature
 * only at the end time after "FinalMorningTime" succeeded, and uses quickReset to tell a first
 * reset from a repeat.
 */
using PixelCrushers.DialogueSystem;
using Com.LuisPedroFonseca.ProCamera2D;
using System.Collections;
using UnityEngine;
using DG.Tweening;

public class RegisMonsterBehavior : WalkingCreature
{
    [SerializeField]
    private ProCamera2DShake shaker;
    [SerializeField]
    private LindaKaijuBehavior kaijuBehavior;

    [SerializeField]
    private SpriteMask gooMask;
    [SerializeField]
    private SpriteRenderer headSprite;
    [SerializeField]
    private SpriteRenderer eye1, eye2;

    [SerializeField]
    private Sprite head1, head2,head2Mole, head3,head3Mole, head4;

    [SerializeField]
    private ParticleSystem bloodExplosion;
    [SerializeField]
    private ParticleSystem bloodStream;
    [SerializeField]
    private SpriteRenderer[] allSprites;

    private string deathMessage;

    private bool hitMole;
    private bool quickReset;


    [SerializeField]
    private GameObject mole;
    [SerializeField]
    private ParticleSystem moleParticles;

    [SerializeField]
    private ParticleSystem moleStream;

    [SerializeField]
    private SpriteRenderer backShadow;

    protected override void ResetCreature()
    {
        if (environmentDataController.GetCurrentTime() == TimePeriod.EndTime && QuestLog.GetQuestState("FinalMorningTime") == QuestState.Success)
        {
            backShadow.sortingOrder = -5;
            base.ResetCreature();
            eye1.enabled = true;
            eye2.enabled = true;
            SetLockDirection(true);
            SetPosition(new Vector3(.542f, -.363f));
            headSprite.sprite = head1;
            animator.speed = 1;
            mole.SetActive(false);
            hitMole = false;
            // The first qualifying reset sends the sprites far back (-20) and sets the flag. Later
            // ones bring them straight to -5, go to Idle and drop the goo mask. Any reset outside
            // the condition clears the flag, so the next qualifying reset counts as first again.
            if (!quickReset)
            {
                SetSortingOrder(-20);
                quickReset = true;
            }
            else
            {
                print("quick reset regis");
                SetSortingOrder(-5);
                SetAnimatorTrigger("Idle");
                gooMask.enabled = false;
            }
        }
        else
            quickReset = false;
    }
    private void ChangeHead(Sprite head)
    {
        foreach (SpriteRenderer sprite in allSprites)
        {
            // Two 1-second yoyo loops tint each sprite yellow and back over 2 seconds.
            // DelayHeadChange swaps the head at the 1-second mark, when the tint peaks.
            sprite.DOColor(Color.yellow, 1f).SetLoops(2, LoopType.Yoyo);
        }


        StartCoroutine(DelayHeadChange(head));
    }
    private IEnumerator DelayHeadChange(Sprite head)
    {
        // The eyes go off at once and stay off; only ResetCreature turns them back on.
        eye1.enabled = false;
        eye2.enabled = false;
        yield return new WaitForSeconds(1f);
        headSprite.sprite = head;
    }

    private IEnumerator RiseFromGoo()
    {

        // Held for the whole rise, about 6.5 seconds of waits, and released at its end.
        environmentDataController.AddWait();
        NPCManager.Instance.SetCameraToTransform(transform);
        SFXManager.instance.PlayEnvironmentSFX("RegisRoar1");
        shaker.Shake(3);
        yield return new WaitForSeconds(1f);
        SFXManager.instance.PlayMusicTrack("BeastTheme");
        SetAnimatorTrigger("Rise");
        SetSortingOrder(-5);
        SFXManager.instance.PlayLoopingSFX("Bubbling",1f);

        SetMaskInteraction(true);
        yield return new WaitForSeconds(0.5f);
        GameObject.Find("RegisGooRise").GetComponent<ParticleSystem>().Play();
        // Scheduled at about 1.5 seconds into the rise, so a 6-second delay puts Davey's line
        // about a second after the 5-second wait below ends and the roar starts.
        NPCManager.Instance.GetNPC("Davey").DelayStartInteract(6f, "NeedYou");
        yield return new WaitForSeconds(5f);
        SFXManager.instance.StopLoop();
        SFXManager.instance.StopMusic();
        NPCManager.Instance.GetNPC("Davey").SetPortraitIndex(13);
        gooMask.enabled = false;
        SetAnimatorTrigger("Roar");
        SetMaskInteraction(false);
        environmentDataController.RemoveWait();
    }

    private IEnumerator StabLinda(string message)
    {

        environmentDataController.AddWait();
        yield return new WaitForSeconds(0.5f);
        SetAnimatorTrigger("Stab");
        // Stored after the stab trigger so GetDeathMessage can hand it out later.
        deathMessage = message;
    }

    public string GetDeathMessage()
    {
        return deathMessage;
    }

    public void HitByLaserMole()
    {
        moleStream.Play();
        headSprite.sprite = head2Mole;
       moleParticles.Play();
        hitMole = true;
        // The mole appears 0.9 seconds later, while HitByLaser runs at once, so the knockback
        // starts together with the mole effects.
        StartCoroutine(DelayMoleAppear());


        // hitMole, set above, later decides which head RegisGoo2 uses.
        HitByLaser();


    }

    private IEnumerator DelayMoleAppear()
    {
        yield return new WaitForSeconds(0.9f);
        SFXManager.instance.PlayEnvironmentSFX("GoreSplat4");
        mole.SetActive(true);
        GetNPC("RegisMonster").SetPortraitIndex(2);
    }
    

    public void HitByLaser()
    {
        SFXManager.instance.PlayEnvironmentSFX("RegisHurtLaser");
        // Entries are tested in order: 1, then 2 or 4, then 3. Only the first active branch runs.
        // With none active, only the hurt sound plays.
        if (QuestLog.GetQuestEntryState("FinalLab3", 1) == QuestState.Active)
        {
            environmentDataController.AddWait();
            SetAnimatorTrigger("KnockedBack");
            // The chain knocks Regis to x .954, then shakes and thuds, then walks the kaiju to x
            // .05. Only when the second walk ends are Davey's line queued and the wait released.
            WalkStraightLine(new Vector2(.954f, -.363f), 1f, delegate
            {
                shaker.Shake(2);
                SFXManager.instance.PlayEnvironmentSFX("Thud");
                kaijuBehavior.WalkStraightLine(new Vector2(.05f, -.363f), 2f, delegate { 
                    GetNPC("Davey").DelayStartInteract(0.5f,"GetHim");
                    environmentDataController.RemoveWait();
                });
            });
        }
        else if(QuestLog.GetQuestEntryState("FinalLab3", 2) == QuestState.Active|| QuestLog.GetQuestEntryState("FinalLab3", 4) == QuestState.Active)
        {
            // No wait is taken here, so play continues while Regis roars after 1 second.
            SetAnimatorTrigger("KnockedBack");
            DelayAnimatorTrigger("Roar", 1f);
            GetNPC("Davey").DelayStartInteract(2f, "MadeHimAngry");
        }
        else if (QuestLog.GetQuestEntryState("FinalLab3", 3) == QuestState.Active)
        {
            environmentDataController.AddWait();
            SetAnimatorTrigger("KnockedUp");
            WalkStraightLine(new Vector2(.954f, -.083f), 1f, delegate
            {
                // On landing at the raised spot (higher y than the entry 1 branch), the shadow
                // moves forward to -2.
                backShadow.sortingOrder = -2;
                kaijuBehavior.WalkStraightLine(new Vector2(.05f, -.087f), 2f, delegate
                {
                    GetNPC("Davey").DelayStartInteract(0.5f, "OnTheRopes");
                    DelayAnimatorTrigger("Battle", 2f);
                    kaijuBehavior.DelayAnimatorTrigger("Battle", 2.5f);
                    environmentDataController.RemoveWait();
                
                });
            });
        }
    }
    public void RegisGoo1()
    {
        SFXManager.instance.PlayEnvironmentSFX("RegisHurt");
        SetAnimatorTrigger("Stung");
        DelayAnimatorTrigger("Battle", 3f);
        DelayAnimatorTrigger("StopHeadChange", 3f);
        GetNPC("Davey").DelayStartInteract(3f, "GoodIdea");
        ChangeHead(head2);
    }
    public void RegisGoo2()
    {
        SFXManager.instance.PlayEnvironmentSFX("RegisHurt");
        GetNPC("Davey").DelayStartInteract(5f, "Juice");
        SetAnimatorTrigger("Stung");
        DelayAnimatorTrigger("StopHeadChange", 3f);
        DelayAnimatorTrigger("Sit", 3f);
        kaijuBehavior.DelayAnimatorTrigger("Roar", 2f);
        StartCoroutine(kaijuBehavior.StartCharge());
        // Once the mole hit has happened, this keeps the mole in the head art.
        if (!hitMole)
            ChangeHead(head3);
        else
            ChangeHead(head3Mole); 
    }
    public void GetBlasted()
    {
        // Freezes the current animation frame while the blood particles play.
        animator.speed = 0;
        headSprite.sprite = head4;
        bloodExplosion.Play();
        bloodStream.Play();
    }
}
