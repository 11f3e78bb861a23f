/*
 * Drives a gator object through placement by time period and through scripted sequences: chomping,
 * swallowing and releasing the player and NPCs, swimming out of the lake and eating the janitor.
 * The inLab flag picks which placement rules apply. Sequences that cross rooms work in three
 * steps: they start on one gator, call EnvironmentManager.ChangeRoom, then find the other gator by
 * object name ("Gator" or "GatorLab") and hand off to it. Most sequences are coroutines bracketed
 * by environmentDataController.AddWait and RemoveWait, often with the RemoveWait inside a tween or
 * room-change callback. Each time-period change calls CheckLindaLocation, which stops this
 * component's coroutines and re-places the gator.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using PixelCrushers.DialogueSystem;

public class Gator : MonoBehaviour
{
    /// <summary>
    /// Selects which branch of CheckLindaLocation runs: the lab placement rules when true, the
    /// schoolyard rules when false.
    /// </summary>
    [SerializeField] private bool inLab;
    [SerializeField] private EnvironmentDataController environmentDataController;
    [SerializeField] private SpriteRenderer lake;
    [SerializeField] private SpriteRenderer gatorWaterCover;

    private Animator animator;

    /// <summary>
    /// Orders used in this class: -15 puts the gator behind while sunk, 0 is its resting order, and
    /// 10 lifts it in front while a chomp rises.
    /// </summary>
    [SerializeField] private UnityEngine.Rendering.SortingGroup gatorSortingGroup;

    [SerializeField] private SpriteRenderer waterCover;

    /// <summary>
    /// Read only at the top of each ChompLoopCoroutine pass, so clearing it lets the current pass
    /// finish rather than stopping it at once.
    /// </summary>
    private bool inChompLoop;
    private BoxCollider2D gatorCollider;

    /// <summary>
    /// The Animator is looked up in children and the collider on this object; both are used
    /// unchecked by CheckLindaLocation and every sequence.
    /// </summary>
    private void Awake()
    {
        animator = GetComponentInChildren<Animator>();
        gatorCollider = GetComponent<BoxCollider2D>();
    }

    /// <summary>
    /// Subscribed only while enabled, so a disabled gator is not re-placed and keeps its old
    /// position until a period change arrives after it is enabled again.
    /// </summary>
    private void OnEnable()
    {
        environmentDataController.timePeriodUpdated.OnEventRaised += CheckLindaLocation;
    }

    private void OnDisable()
    {
        environmentDataController.timePeriodUpdated.OnEventRaised -= CheckLindaLocation;
    }

    /// <summary>
    /// Runs on every time-period change. StopAllCoroutines cancels any chomp loop or scripted
    /// sequence still running on this component before the gator is placed for the new period;
    /// tweens already started keep running.
    /// </summary>
    private void CheckLindaLocation()
    {
        StopAllCoroutines();
        SetAnimatorTrigger("Reset");
        SetAnimatorTrigger("Idle");

        if (inLab)
        {
            // The lab gator surfaces at y -0.139 with its collider on during the morning, lunch
            // and schoolyard periods. In every other period it sits 0.311 lower at order -15 with
            // the collider off.
            if(environmentDataController.GetCurrentTime() == TimePeriod.LunchTime || environmentDataController.GetCurrentTime() == TimePeriod.MorningTime || environmentDataController.GetCurrentTime() == TimePeriod.SchoolyardTime)
            {
                transform.localPosition = new Vector3(-2.165f, -0.139f);
                gatorCollider.enabled = true;
            }
            else
            {
                gatorSortingGroup.sortingOrder = -15;
                gatorCollider.enabled = false;
                transform.localPosition = new Vector3(-2.165f, -0.45f);
            }
        }
        else
        {
            // The schoolyard gator chomps repeatedly at EndTime unless the Player.StartLab
            // variable is true or the JanitorLunch quest has succeeded. Any other period clears
            // the loop flag.
            if (environmentDataController.GetCurrentTime() == TimePeriod.EndTime)
            {
                if(!DialogueLua.GetVariable("Player.StartLab").asBool && QuestLog.GetQuestState("JanitorLunch") != QuestState.Success)
                    ChompLoop();
            }
            else
                inChompLoop = false;

            // At schoolyard, recess, end and true-end periods it rests at (1.633, -0.77) and
            // Env.LindaInLab is set true. Otherwise it is moved to y 10 and the variable is set
            // false. A chomp loop started above makes no change for 0.25 s, so placing it after
            // the loop starts is harmless.
            if (environmentDataController.GetCurrentTime() == TimePeriod.SchoolyardTime || environmentDataController.GetCurrentTime() == TimePeriod.RecessTime || environmentDataController.GetCurrentTime() == TimePeriod.EndTime || environmentDataController.GetCurrentTime() == TimePeriod.TrueEndTime)
            {
                gatorSortingGroup.sortingOrder = 0;
                DialogueLua.SetVariable("Env.LindaInLab", true);
                transform.localPosition = new Vector3(1.633f, -0.77f);
            }
            else
            {
                DialogueLua.SetVariable("Env.LindaInLab", false);
                transform.localPosition = new Vector3(0, 10f, 0);
            }
        }
    }

    public void Chomp()
    {
        StartCoroutine(WaitChomp());
    }

    /// <summary>
    /// A single bite, timed from the call: order 10 at 0.25 s, then the bite sound plus Chomp and
    /// Rise triggers at 1 s. At 3 s the order returns to 0 as the lake and water cover start a 2 s
    /// red tint, which finishes at 5 s.
    /// </summary>
    IEnumerator WaitChomp()
    {
        yield return new WaitForSeconds(0.25f);
        gatorSortingGroup.sortingOrder = 10;
        yield return new WaitForSeconds(0.75f);
        SFXManager.instance.PlayEnvironmentSFX("GatorBite");
        animator.SetTrigger("Chomp");
        animator.SetTrigger("Rise");
        yield return new WaitForSeconds(2f);
        // DOTween colour tweens run outside the coroutine, so StopAllCoroutines does not halt a
        // tint already started.
        lake.DOColor(new Color(1f, 0.5f, 0.5f), 2f);
        waterCover.DOColor(new Color(0.7f, 0.3f, 0.3f, 0.3f), 2f);
        gatorSortingGroup.sortingOrder = 0;
    }

    /// <summary>
    /// Calling this while a loop already runs adds a second coroutine, and both keep going for as
    /// long as the flag stays true.
    /// </summary>
    public void ChompLoop()
    {
        inChompLoop = true;
        StartCoroutine(ChompLoopCoroutine());
    }

    public void EndChompLoop()
    {
        inChompLoop = false;
    }

    /// <summary>
    /// Each pass lasts 3 s (0.25 + 0.75 + 2) and plays Rise with QuickChomp, without the sound or
    /// tint of WaitChomp. After EndChompLoop, the pass in progress still finishes, up to 3 s later.
    /// </summary>
    IEnumerator ChompLoopCoroutine()
    {
        while(inChompLoop)
        {
            yield return new WaitForSeconds(0.25f);
            gatorSortingGroup.sortingOrder = 10;
            yield return new WaitForSeconds(0.75f);
            animator.SetTrigger("Rise");
            animator.SetTrigger("QuickChomp");
            yield return new WaitForSeconds(2f);
            gatorSortingGroup.sortingOrder = 0;
        }
    }

    /// <summary>
    /// An active NuggetLab quest picks the variant that also points the camera at the gator and
    /// starts Lily's WayOut interaction.
    /// </summary>
    public void SwimUpToLab()
    {
        if (QuestLog.GetQuestState("NuggetLab") == QuestState.Active)
        {
            StartCoroutine(DelaySwimUpToLabNugget());
        }
        else
        {
            StartCoroutine(DelaySwimUpToLab());
        }
    }

    #region END GATOR

    /// <summary>
    /// EnterLair and ExitLair share EnterLairCoroutine. The argument is the destination room, and
    /// from it the coroutine picks the jump point, the particle object and the way the gator sinks.
    /// </summary>
    private void EnterLair()
    {
        StartCoroutine(EnterLairCoroutine(Room.Lab));
    }

    private void ExitLair()
    {
        StartCoroutine(EnterLairCoroutine(Room.Schoolyard));
    }

    private void EnterMouth()
    {
        StartCoroutine(PlayerEnterMouthCoroutine());
    }

    /// <summary>
    /// Same opening as EnterLairCoroutine: growl at 0.5 s, mouth open at 1.5 s, jump at 2 s. Here
    /// the player stays at (-1.935, -0.2) with the collider off, and the wait is released only in
    /// the walk callback, after Nugget's Tamed interaction is scheduled.
    /// </summary>
    IEnumerator PlayerEnterMouthCoroutine()
    {
        environmentDataController.AddWait();
        yield return new WaitForSeconds(0.5f);
        SFXManager.instance.PlayEnvironmentSFX("LindaGrowl", 6);
        yield return new WaitForSeconds(1f);
        SetAnimatorTrigger("HoldMouthOpen");
        yield return new WaitForSeconds(0.5f);
        PlayerController player = FindAnyObjectByType<PlayerController>();
        player.SetAnimatorBool("OverrideWalk", true);
        player.SetAnimatorTrigger("Jump");
        player.WalkStraightLine(new Vector2(-1.935f, -0.2f), 0.5f, () =>
        {
            player.SetAnimatorTrigger("Idle");
            player.SetAnimatorBool("OverrideWalk", false);
            player.SetCollider2D(false);
            NPCManager.Instance.GetNPC("Nugget").DelayStartInteract(0.5f, "Tamed");
            environmentDataController.RemoveWait();
        });
    }

    private void EatAllKids()
    {
        StartCoroutine(EatAllKidsCoroutine());
    }

    /// <summary>
    /// Player, Lily and Nugget are flattened to scale Y 0 over 0.25 s to look swallowed;
    /// LetKidsOutCoroutine later scales them back to 1.
    /// </summary>
    IEnumerator EatAllKidsCoroutine()
    {
        environmentDataController.AddWait();
        SetAnimatorTrigger("CloseMouth");

        FindAnyObjectByType<PlayerController>().transform.DOScaleY(0, 0.25f);
        NPCManager.Instance.GetNPC("Lily").transform.DOScaleY(0, 0.25f);
        NPCManager.Instance.GetNPC("Nugget").transform.DOScaleY(0, 0.25f);

        yield return new WaitForSeconds(0.25f);
        GameObject.Find("LindaMouthParticlesLab").GetComponent<ParticleSystem>().Play();

        SFXManager.instance.PlayEnvironmentSFX("Splash");
        yield return new WaitForSeconds(0.75f);
        gatorSortingGroup.sortingOrder = -15;

        // Sinks over 1.5 s at order -15, the same order the lab gator is given when submerged in
        // CheckLindaLocation.
        transform.DOMoveY(-0.424f, 1.5f);
        yield return new WaitForSeconds(1.5f);

        // RiseToSchoolyard is called before RemoveWait, and its coroutine takes its own AddWait
        // before its first yield, so the wait passes to the schoolyard gator with no gap. The
        // sorting reset here applies to this lab gator, not the one found by name.
        EnvironmentManager.Instance.ChangeRoom(Room.Schoolyard, () =>
        {
            gatorSortingGroup.sortingOrder = 0;

            GameObject.Find("Gator").GetComponent<Gator>().RiseToSchoolyard();
            environmentDataController.RemoveWait();
        }, false);
    }

    public void RiseToSchoolyard()
    {
        StartCoroutine(RiseToSchoolyardCoroutine());
    }

    /// <summary>
    /// Player sprites stay hidden until LetKidsOutCoroutine or LetKidsOutFinalCoroutine enables
    /// them again. The LakeMask turned on here is not turned off by this coroutine.
    /// </summary>
    IEnumerator RiseToSchoolyardCoroutine()
    {
        NPCManager.Instance.GetPlayerController().SetPlayerSpritesEnabled(false);
        
        // Starts 0.469 below its resting y of -0.77, waits 1 s, then rises over 1.5 s; Davey's
        // Okay dialogue fires at 2.5 s.
        transform.localPosition = new Vector3(1.633f, -1.239f);
        environmentDataController.AddWait();
        GameObject.Find("LakeMask").GetComponent<SpriteRenderer>().enabled = true;
        yield return new WaitForSeconds(1f);
        transform.DOLocalMoveY(-0.77f, 1.5f);
        yield return new WaitForSeconds(1.5f);
        NPCManager.Instance.GetNPC("Davey").FireDialogue("Okay");
        environmentDataController.RemoveWait();
    }

    /// <summary>
    /// Runs with no coroutine and no wait. The LakeMask stays on until the 1.5 s rise completes and
    /// the growl plays. Davey's YouCame interaction is delayed 2 s from the call, so it begins 0.5
    /// s after the rise ends.
    /// </summary>
    private void RiseToSYFinal()
    {
        var lm = GameObject.Find("LakeMask").GetComponent<SpriteRenderer>();
        lm.enabled = true;
        transform.localPosition = new Vector3(1.633f, -1.239f);
        transform.DOLocalMoveY(-0.77f, 1.5f).OnComplete(() =>
        {
            SFXManager.instance.PlayEnvironmentSFX("LindaGrowl");
            lm.enabled = false;
        });
        NPCManager.Instance.GetNPC("Davey").DelayStartInteract(2f, "YouCame");
    }

    /// <summary>
    /// Starts the same coroutine as LetKidsOutLabFinal, but is public.
    /// </summary>
    public void RiseToLabFinal()
    {
        StartCoroutine(LetKidsOutFinalCoroutine());
    }

    private void SinkToLabFinal()
    {
        StartCoroutine(EatEverythingFinal());
    }

    /// <summary>
    /// The final-ending counterpart of EatAllKidsCoroutine. It also flattens Davey and both
    /// schoolyard bunnies, sinks to y -1.9 behind the LakeMask and hands off to the GatorLab
    /// object. That object's LetKidsOutFinalCoroutine takes its AddWait on its first line, before
    /// this RemoveWait runs.
    /// </summary>
    IEnumerator EatEverythingFinal()
    {
        environmentDataController.AddWait();
        GameObject.Find("LakeMask").GetComponent<SpriteRenderer>().enabled = true;
        SetAnimatorTrigger("CloseMouth");

        FindAnyObjectByType<PlayerController>().transform.DOScaleY(0, 0.25f);
        NPCManager.Instance.GetNPC("Lily").transform.DOScaleY(0, 0.25f);
        NPCManager.Instance.GetNPC("Nugget").transform.DOScaleY(0, 0.25f);
        NPCManager.Instance.GetNPC("Davey").transform.DOScaleY(0, 0.25f);
        GameObject.Find("FinalBunnySY1").transform.DOScaleY(0, 0.25f);
        GameObject.Find("FinalBunnySY2").transform.DOScaleY(0, 0.25f);

        yield return new WaitForSeconds(0.25f);
        GameObject.Find("LindaMouthParticles").GetComponent<ParticleSystem>().Play();

        SFXManager.instance.PlayEnvironmentSFX("Splash");
        yield return new WaitForSeconds(0.75f);
        gatorSortingGroup.sortingOrder = 0;

        transform.DOMoveY(-1.9f, 1.5f);
        yield return new WaitForSeconds(1.5f);

        EnvironmentManager.Instance.ChangeRoom(Room.Lab, () =>
        {
            gatorSortingGroup.sortingOrder = 0;

            GameObject.Find("GatorLab").GetComponent<Gator>().LetKidsOutLabFinal();
            environmentDataController.RemoveWait();
        }, false);
    }

    private void LetKidsOutLabFinal()
    {
        StartCoroutine(LetKidsOutFinalCoroutine());
    }

    /// <summary>
    /// The gator rises from -0.464 to -0.139 over 1 s, and the mouth opens at 2 s. Everyone is
    /// restored to full height, turned with SetDirection(true) and placed just inside the mouth.
    /// They then leave one per 0.5 s in the order Davey, Lily, Nugget, bunny, player, so the last
    /// jump ends 2.5 s after the mouth opens.
    /// </summary>
    IEnumerator LetKidsOutFinalCoroutine()
    {
        environmentDataController.AddWait();

        transform.localPosition = new Vector3(-2.165f, -0.464f);
        transform.DOMoveY(-0.139f, 1f);
        yield return new WaitForSeconds(2f);
        SetAnimatorTrigger("HoldMouthOpen");

        var player = NPCManager.Instance.GetPlayerController();

        NPCBehavior lily = NPCManager.Instance.GetNPC("Lily");
        NPCBehavior nugget = NPCManager.Instance.GetNPC("Nugget");
        NPCBehavior davey = NPCManager.Instance.GetNPC("Davey");
        FinalBunnyBehavior bunny = GameObject.Find("FinalBunnyLab").GetComponent<FinalBunnyBehavior>();

        // Shared first hop target; each character then walks on to its own spot.
        Vector3 landingPoint = new Vector3(-1.62f, -0.226f);

        player.transform.DOScaleY(1, 0.25f);
        lily.transform.DOScaleY(1, 0.25f);
        nugget.transform.DOScaleY(1, 0.25f);
        davey.transform.DOScaleY(1, 0.25f);
        bunny.transform.DOScaleY(1, 0.25f);

        nugget.SetDirection(true);
        lily.SetDirection(true);
        davey.SetDirection(true);
        player.SetDirection(true);
        player.SetPosition(new Vector3(-1.906f, -0.119f));
        nugget.ChangeRoom(Room.Lab, new Vector2(-1.886f, -0.217f));
        lily.ChangeRoom(Room.Lab, new Vector2(-1.846f, -0.221f));
        davey.ChangeRoom(Room.Lab, new Vector2(-1.822f, -0.226f));

        NPCManager.Instance.GetPlayerController().SetPlayerSpritesEnabled(true);

        davey.SetOverrideWalkAnim(true);
        davey.SetAnimatorTrigger("Jump");
        davey.WalkStraightLine(new Vector3(-1.62f, -0.226f), 0.5f);
        yield return new WaitForSeconds(0.5f);
        // The walk-animation override covers only the jump and is turned off before the walk to
        // the final spot, whose callback turns Davey around and sets his sorting override to 0.
        davey.SetOverrideWalkAnim(false);
        davey.WalkStraightLine(new Vector3(-1.116f, -0.226f), 0f, () =>
        {
            davey.SetDirection(false);
            davey.OverrideSortingGroup(0);
        });

        lily.SetOverrideWalkAnim(true);
        lily.SetAnimatorTrigger("Jump");
        lily.WalkStraightLine(landingPoint, 0.5f);
        yield return new WaitForSeconds(0.5f);
        lily.SetOverrideWalkAnim(false);
        lily.WalkStraightLine(new Vector3(-1.419f, -0.093f), 0f, () =>
        {
            lily.OverrideSortingGroup(0);
            lily.SetDirection(false);
        });

        nugget.SetOverrideWalkAnim(true);
        nugget.SetAnimatorTrigger("Jump");
        nugget.WalkStraightLine(landingPoint, 0.5f);
        yield return new WaitForSeconds(0.5f);
        nugget.SetOverrideWalkAnim(false);
        nugget.WalkStraightLine(new Vector3(-1.292f, -0.345f), 0f, () =>
        {
            nugget.SetLockDirection(false);
            nugget.OverrideSortingGroup(0);
            nugget.SetDirection(false);
        });

        bunny.WalkStraightLine(landingPoint, 0.5f, null);
        yield return new WaitForSeconds(0.5f);
        bunny.WalkStraightLine(new Vector2(-1.438f, -0.237f), 0f, () =>
        {
            bunny.SetSortingOrder(0);
            bunny.SetDirection(false);
        });

        player.SetAnimatorBool("OverrideWalk", true);
        player.SetAnimatorTrigger("Jump");
        player.WalkStraightLine(landingPoint, 0.5f);
        yield return new WaitForSeconds(0.5f);
        // These calls give the player normal control back: direction unlocked, default sorting
        // group, walk override off, and the collider that PlayerEnterMouthCoroutine turned off
        // enabled again.
        player.SetLockDirection(false);
        player.SetSortingGroup(SortingGroupID.Player);
        player.OverrideWalk(false);
        player.SetCollider2D(true);

        // Nugget's We'reHere interaction starts 0.5 s after the mouth closes. The wait is released
        // at once, without waiting for it.
        SetAnimatorTrigger("CloseMouth");
        GameObject.Find("LindaMouthParticlesLab").GetComponent<ParticleSystem>().Play();

        SFXManager.instance.PlayEnvironmentSFX("Splash");
        nugget.DelayStartInteract(0.5f, "We'reHere");

        environmentDataController.RemoveWait();
    }

    #endregion

    #region FIREMAN GATORS

    private void LetKidsOut()
    {
        StartCoroutine(LetKidsOutCoroutine());
    }

    /// <summary>
    /// Schoolyard release after a swallow: growl, then mouth open after 1 s. Lily, Nugget and the
    /// player then jump out at 0.25 s intervals from spots beside the mouth, each turned with
    /// SetDirection(false).
    /// </summary>
    IEnumerator LetKidsOutCoroutine()
    {
        environmentDataController.AddWait();

        SFXManager.instance.PlayEnvironmentSFX("LindaGrowl");

        yield return new WaitForSeconds(1f);
        SetAnimatorTrigger("HoldMouthOpen");

        var player = NPCManager.Instance.GetPlayerController();

        NPCBehavior lily = NPCManager.Instance.GetNPC("Lily");
        NPCBehavior nugget = NPCManager.Instance.GetNPC("Nugget");

        // Order 11 is above every order this class gives the gator (at most 10), so the three draw
        // in front of it while jumping out.
        player.SetSortingGroup(11);
        lily.OverrideSortingGroup(11);
        nugget.OverrideSortingGroup(11);

        player.transform.DOScaleY(1, 0.25f);
        lily.transform.DOScaleY(1, 0.25f);
        nugget.transform.DOScaleY(1, 0.25f);

        nugget.SetDirection(false);
        lily.SetDirection(false);
        player.SetDirection(false);
        player.SetPosition(new Vector3(1.413f, -0.813f));
        nugget.ChangeRoom(Room.Schoolyard, new Vector2(1.369f, -0.835f));
        lily.ChangeRoom(Room.Schoolyard, new Vector2(1.329f, -0.85f));

        NPCManager.Instance.GetPlayerController().SetPlayerSpritesEnabled(true);

        lily.SetOverrideWalkAnim(true);
        lily.SetAnimatorTrigger("Jump");
        lily.WalkStraightLine(new Vector3(1.052f, -0.803f), 0.5f);

        yield return new WaitForSeconds(0.25f);

        nugget.SetOverrideWalkAnim(true);
        nugget.SetAnimatorTrigger("Jump");
        nugget.WalkStraightLine(new Vector3(1.258f, -0.957f), 0.5f);

        yield return new WaitForSeconds(0.25f);

        player.SetAnimatorBool("OverrideWalk", true);
        player.SetAnimatorTrigger("Jump");
        player.WalkStraightLine(new Vector2(1.16f, -0.864f), 0.5f);
        // The player's jump starts last but is waited on in full, so all three overrides clear 0.5
        // s after it starts, 1 s after the first jump.
        yield return new WaitForSeconds(0.5f);
        nugget.SetOverrideWalkAnim(false);
        lily.SetOverrideWalkAnim(false);
        player.SetAnimatorBool("OverrideWalk", false);
        SetAnimatorTrigger("CloseMouth");
        GameObject.Find("LindaMouthParticles").GetComponent<ParticleSystem>().Play();

        SFXManager.instance.PlayEnvironmentSFX("Splash");
        // Davey's portrait is set to index 0 before his How interaction, which begins 0.5 s later.
        NPCManager.Instance.GetNPC("Davey").SetPortraitIndex(0);
        NPCManager.Instance.GetNPC("Davey").DelayStartInteract(0.5f, "How");

        environmentDataController.RemoveWait();
    }

    /// <summary>
    /// Timeline: growl at 0.5 s, mouth open at 1.5 s, player jumps at 2 s, mouth closes and the
    /// player flattens at 3 s, splash at 3.25 s, sink from 4 s to 5.5 s, then the room change. The
    /// ChangeRoom callback captures lm, which is non-null, and so toggled, only for the Lab
    /// destination.
    /// </summary>
    IEnumerator EnterLairCoroutine(Room toRoom)
    {
        environmentDataController.AddWait();

        yield return new WaitForSeconds(0.5f);
        SFXManager.instance.PlayEnvironmentSFX("LindaGrowl");
        yield return new WaitForSeconds(1f);
        SetAnimatorTrigger("HoldMouthOpen");
        yield return new WaitForSeconds(0.5f);
        PlayerController player = FindAnyObjectByType<PlayerController>();
        player.SetAnimatorBool("OverrideWalk", true);
        player.SetAnimatorTrigger("Jump");
        // The default jump target serves the Lab destination; Schoolyard swaps in the point on the
        // other side.
        Vector2 endpoint = new Vector2(1.363f, -0.847f);
        if(toRoom == Room.Schoolyard)
        {
            endpoint = new Vector2(-1.878f, -0.2f);
        }
        player.WalkStraightLine(endpoint, 0.5f, () =>
        {
            player.SetAnimatorTrigger("Idle");
            player.SetAnimatorBool("OverrideWalk", false);
            player.SetCollider2D(false);
        });

        yield return new WaitForSeconds(1f);

        SetAnimatorTrigger("CloseMouth");
        player.transform.DOScaleY(0f, 0.25f);

        yield return new WaitForSeconds(0.25f);

        if (toRoom == Room.Lab)
        {
            GameObject.Find("LindaMouthParticles").GetComponent<ParticleSystem>().Play();
        }
        else
        {
            GameObject.Find("LindaMouthParticlesLab").GetComponent<ParticleSystem>().Play();
        }

        SFXManager.instance.PlayEnvironmentSFX("Splash");

        yield return new WaitForSeconds(0.75f);

        SpriteRenderer lm = null;

        if (toRoom == Room.Lab)
        {
            lm = GameObject.Find("LakeMask").GetComponent<SpriteRenderer>();
            // For Lab the gator sinks to world y -1.9 behind the LakeMask, with no sorting change,
            // unlike the order -15 sink used for Schoolyard.
            transform.DOMoveY(-1.9f, 1.5f);
        }
        else
        {
            gatorSortingGroup.sortingOrder = -15;
            transform.DOMoveY(-0.424f, 1.5f);
        }
        if (lm) lm.enabled = true;

        yield return new WaitForSeconds(1.5f);

        // After the room change the player is made collidable and full size again, undoing the
        // DOScaleY to 0. For Lab the gator also snaps back to the resting position
        // CheckLindaLocation gives the schoolyard gator.
        EnvironmentManager.Instance.ChangeRoom(toRoom, () =>
        {
            if (lm) lm.enabled = false;

            gatorSortingGroup.sortingOrder = 0;

            player.SetCollider2D(true);
            player.transform.localScale = Vector3.one;

            if (toRoom == Room.Lab)
                transform.localPosition = new Vector3(1.633f, -0.77f);
            environmentDataController.RemoveWait();
        }, false);
    }

    /// <summary>
    /// The wait is held until the rise completes, 2 s after the call: a 1 s delay, then a 1 s rise.
    /// The collider turns on as soon as the rise starts, not when it ends.
    /// </summary>
    IEnumerator DelaySwimUpToLab()
    {
        environmentDataController.AddWait();
        yield return new WaitForSeconds(1f);
        transform.DOLocalMoveY(-0.139f, 1f).OnComplete(() =>
        {
            SFXManager.instance.PlayEnvironmentSFX("LindaGrowl");
            SetAnimatorTrigger("HoldMouthOpen");
            environmentDataController.RemoveWait();
        });
        
        gatorCollider.enabled = true;
    }

    /// <summary>
    /// The camera follows the gator through the 3 s lead-in. Lily's WayOut interaction begins 2 s
    /// after the rise completes, by which time the wait has already been released.
    /// </summary>
    IEnumerator DelaySwimUpToLabNugget()
    {
        environmentDataController.AddWait();
        NPCManager.Instance.SetCameraToTransform(transform);
        yield return new WaitForSeconds(3f);
        transform.DOLocalMoveY(-0.139f, 1f).OnComplete(() =>
        {
            SFXManager.instance.PlayEnvironmentSFX("LindaGrowl");
            NPCManager.Instance.GetNPC("Lily").DelayStartInteract(2f, "WayOut");
            environmentDataController.RemoveWait();
        });

        gatorCollider.enabled = true;
    }

    public void SwimOutOfLake()
    {
        StartCoroutine(GatorSwimOut());
    }

    /// <summary>
    /// Lasts 4 s in total: hit sound at 0.25 s, then at 1 s a growl and a linear 1 s swim to (1.3,
    /// -0.587). A linear 2 s walk to (0.296, -0.414) follows while the water cover fades over 0.5
    /// s. The Janitor's StartLindaKill runs just before the wait is released.
    /// </summary>
    IEnumerator GatorSwimOut()
    {
        environmentDataController.AddWait();
        yield return new WaitForSeconds(0.25f);
        SFXManager.instance.PlayEnvironmentSFX("SubtleHit");
        yield return new WaitForSeconds(0.75f);
        SFXManager.instance.PlayEnvironmentSFX("LindaGrowl", 6);
        animator.SetTrigger("Swim");
        transform.DOMove(new Vector3(1.3f, -0.587f), 1f).SetEase(Ease.Linear);
        yield return new WaitForSeconds(1f);
        animator.SetTrigger("Walk");
        waterCover.DOFade(0f, 0.5f);
        transform.DOMove(new Vector3(0.296f, -0.414f), 2f).SetEase(Ease.Linear);
        yield return new WaitForSeconds(2f);
        animator.SetTrigger("IdleOnGround");
        FindObjectOfType<Janitor>().StartLindaKill();
        environmentDataController.RemoveWait();
    }
    #endregion

    #region JANITOR


    public void GatorDie()
    {
        animator.SetTrigger("Die");
    }

    public void SetAnimatorTrigger(string trigger)
    {
        animator.SetTrigger(trigger);
    }

    public void EatJanitor()
    {
        StartCoroutine(EatJanitorCoroutine());
    }

    /// <summary>
    /// No AddWait here. Chomp starts at 2.5 s and its bite lands 1 s later, so the sound and
    /// triggers play at 3.5 s and the janitor is bitten in half at 3.75 s. The gator then slides to
    /// local x 1.762, arriving at 5.25 s, and Davey walks over at 5.75 s.
    /// </summary>
    IEnumerator EatJanitorCoroutine()
    {
        FindObjectOfType<Janitor>().SetDraggable(true);

        SFXManager.instance.PlayEnvironmentSFX("LindaGrowl", 1);
        yield return new WaitForSeconds(2.5f);
        Chomp();
        yield return new WaitForSeconds(1.25f);
        FindAnyObjectByType<Janitor>().GetBittenInHalf();
        yield return new WaitForSeconds(1f);
        transform.DOLocalMoveX(1.762f, 0.5f);
        yield return new WaitForSeconds(1f);

        FindObjectOfType<Davey>().WalkToLindaAfterAxe();
    }
    #endregion
}
