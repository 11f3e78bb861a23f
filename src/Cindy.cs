/*
 * Drives Cindy's scripted behaviour through the school day's time periods, using NPCBehavior
 * helpers for walking, holding items, dialogue and animation. OnTimePeriodUpdated reads quest
 * states from the Dialogue System's QuestLog and Lua variables. From those it places her, sets her
 * status or registers start events. The remaining methods are scene steps that chain movement
 * callbacks into dialogue. Asynchronous steps are bracketed by environmentDataController.AddWait
 * and RemoveWait, with RemoveWait placed in the last callback or at the end of a coroutine. The
 * greenHit flag is shared by the plant-hit and throw sequences and is reset at EndTime.
 */
using Com.LuisPedroFonseca.ProCamera2D;
using DG.Tweening;
using Dreamteck.Splines;
using PixelCrushers.DialogueSystem;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

public class Cindy : NPCBehavior
{
    /// <summary>
    /// Passed to AddAppleEvent by WalkToDollHouse, but only when the AliceSchoolyard quest has
    /// succeeded.
    /// </summary>
    [SerializeField] private AppleEvent failHouse1;
    /// <summary>
    /// Spline positioners for the two throw flights: sp1 moves Cindy in GetThrownCoroutine and sp2
    /// in GetThrownAgain. Each is enabled only while its flight runs.
    /// </summary>
    [SerializeField] private SplinePositioner sp1;
    [SerializeField] private SplinePositioner sp2;
    /// <summary>
    /// Foam effect started by GetPoisonedInactive and Feint and stopped through StopFoam.
    /// </summary>
    [SerializeField] private ParticleSystem foam;
    /// <summary>
    /// Queued as the next apple event once Cindy has carried the blue bouquet to Emmy in
    /// GetBlueFlowers.
    /// </summary>
    [SerializeField] private AppleEvent blueFlowersRecess;
    /// <summary>
    /// Queued as the next apple event by GetPoisonedInactive, and by Feint only when the current
    /// time is RecessTime.
    /// </summary>
    [SerializeField] private AppleEvent dieAtRecess;

    /// <summary>
    /// The foot renderers switch between rubySlipper and regularLeg. OnTimePeriodUpdated puts
    /// regularLeg back on every period change, so SetRubySlippers lasts only until the next change.
    /// </summary>
    [SerializeField] private SpriteRenderer foot1;
    [SerializeField] private SpriteRenderer foot2;
    [SerializeField] private Sprite rubySlipper;
    [SerializeField] private Sprite regularLeg;

    /// <summary>
    /// Selects which plant-hit animation and which throw flight comes next; true selects GetHit and
    /// GetThrownCoroutine. GetHitByPlant and GetThrownCoroutine flip it, and EndTime sets it back
    /// to true.
    /// </summary>
    private bool greenHit = true;

    public override void OnTimePeriodUpdated()
    {
        // Base handling runs before the feet are reset and before the period-specific setup below.
        base.OnTimePeriodUpdated();
        foot1.sprite = regularLeg;
        foot2.sprite = regularLeg;
        switch (environmentDataController.GetCurrentTime())
        {
            case TimePeriod.MorningTime:
                // Morning: the flower approach is registered as a Classroom start event only after
                // EmmySchoolyard has succeeded.
                if (QuestLog.GetQuestState("EmmySchoolyard") == QuestState.Success)
                {
                    environmentDataController.AddStartEvent(ApproachEmmyForFlowers, Room.Classroom, 10);
                }
                break;
            case TimePeriod.LunchTime:
                // Lunch: a succeeded EmmyMorningTime sends Cindy to Emmy, while an active one
                // opens WheresEmmy after 0.5 s instead. Any other state adds no start event here.
                if (QuestLog.GetQuestState("EmmyMorningTime") == QuestState.Success)
                {
                    environmentDataController.AddStartEvent(WalkToEmmyLunch, Room.Cafeteria, 0);
                } else if(QuestLog.GetQuestState("EmmyMorningTime") == QuestState.Active)
                {
                    environmentDataController.AddStartEvent(()=>{ DelayStartInteract(0.5f, "WheresEmmy"); }, Room.Cafeteria, 0);
                }
                // Checked independently of the Emmy branches above, so both can apply in the same
                // lunch period.
                if (QuestLog.GetQuestState("FinalMorningTime") == QuestState.Success)
                {
                    ChangeRoom(Room.Schoolyard, new Vector2(-0.831f, -0.911f));
                    UpdateNPCStatus("AlwaysLate");
                }
                break;
            case TimePeriod.RecessTime:
                
                // Recess checks run in priority order: a succeeded DaveyMorningTime wins over
                // EmmySchoolyard. The Lua variable Env.TookBlueFlowers is read only when neither
                // quest has succeeded.
                if(QuestLog.GetQuestState("DaveyMorningTime") == QuestState.Success)
                {
                    UpdateNPCStatus("StartCarla");
                    SetLockDirection(true);
                }
                else if (QuestLog.GetQuestState("EmmySchoolyard") == QuestState.Success)
                {
                    // With EmmySchoolyard done, an active EmmyMorningTime puts her at the Torture
                    // spot. An unfinished EmmyLunch means she already holds the red flowers, and a
                    // succeeded EmmyLunch gives her BlueBouquet3.
                    if (QuestLog.GetQuestState("EmmyMorningTime") == QuestState.Active)
                    {
                        SetPosition(new Vector2(1.87f, -1.049f));
                        UpdateNPCStatus("Torture");
                    }
                    else if(QuestLog.GetQuestState("EmmyLunch") != QuestState.Success)
                    {
                        SetStoleFlowers();
                    }
                    else
                    {
                        HoldObject(GameObject.Find("BlueBouquet3").transform, new Vector2(0.066f, 0.022f), new Vector3(0, 0, -30), false);
                    }
                }
                else
                {
                    if (DialogueLua.GetVariable("Env.TookBlueFlowers").asBool == true)
                    {
                        SetPosition(new Vector2(1.87f, -1.049f));
                        UpdateNPCStatus("Torture");
                    }
                    else
                    {
                        SetLockDirection(true); 
                    }
                }
                break;
            case TimePeriod.EndTime:
                // Resetting here makes each day's first plant hit and first throw take the
                // greenHit variant.
                greenHit = true;
                break;
        }
    }

    /// <summary>
    /// Walks to (1.843, 0.03). On arrival it disables the GardenBlock collider, turns Cindy and
    /// Emmy toward each other and continues the conversation. The wait is released only in the
    /// arrival callback.
    /// </summary>
    private void WalkToEmmy()
    {
        SetCameraToSelf();
        environmentDataController.AddWait();
        WalkToPoint(new Vector3(1.843f, 0.03f), 1f, false, () =>
        {
            GameObject.Find("GardenBlock").GetComponent<BoxCollider2D>().enabled = false;
            SetDirection(false);
            SetLockDirection(true);
            GetNPC("Emmy").SetDirection(true);
            FireDialogue();
            environmentDataController.RemoveWait();
        });
    }

    /// <summary>
    /// On arrival this starts KickVeggies, which holds its own wait and fires the next dialogue
    /// after the kicks, while Emmy gets portrait 4 and the Flail trigger.
    /// </summary>
    private void WalkToGardenCenter()
    {
        environmentDataController.AddWait();
        WalkToPoint(new Vector3(1.746f, 0.243f), 0.5f, false, () =>
        {
            StartCoroutine(KickVeggies());
            SetDirection(false);
            NPCManager.Instance.GetNPC("Emmy").SetPortraitIndex(4);
            NPCManager.Instance.GetNPC("Emmy").SetDirection(false);
            NPCManager.Instance.GetNPC("Emmy").SetAnimatorTrigger("Flail");
            environmentDataController.RemoveWait();
        });
    }

    /// <summary>
    /// A second round of kicks with both NPCs facing the other way. No wait is added here; the one
    /// inside KickVeggies covers the kicks.
    /// </summary>
    private void KickVeggies2()
    {
        SetDirection(true);
        StartCoroutine(KickVeggies());
        NPCManager.Instance.GetNPC("Emmy").SetDirection(true);
    }

    private void Spit()
    {
        SetAnimatorTrigger("Spit");
        DelayStartInteract(1f);
    }

    /// <summary>
    /// Plays Kick twice, 0.5 s apart, so the dialogue fires about 1 s after the start. The wait
    /// spans that whole second.
    /// </summary>
    private IEnumerator KickVeggies()
    {
        environmentDataController.AddWait();
        for(int i = 0; i < 2; i++)
        {
            SetAnimatorTrigger("Kick");
            yield return new WaitForSeconds(0.5f);
        }
        FireDialogue();
        environmentDataController.RemoveWait();
    }

    /// <summary>
    /// Facing is unlocked so the walk can turn her; MuddyShoes fires once she is back at her start
    /// point.
    /// </summary>
    private void ReturnToStartGarden()
    {
        SetLockDirection(false);
        environmentDataController.AddWait();
        ReturnToStartPoint(1.5f, false, () =>
         {
             FireDialogue("MuddyShoes");
             environmentDataController.RemoveWait();
         });
    }

    /// <summary>
    /// Skips the doll house scene once EmmySchoolyard has succeeded.
    /// </summary>
    public void MorningTimeWalk()
    {
        if(QuestLog.GetQuestState("EmmySchoolyard") != QuestState.Success)
        {
            WalkToDollHouse();
        }
    }

    private void DrugScream()
    {
        SetPortraitIndex(14);
        // Uses shake preset 0 on the first ProCamera2DShake found in the scene.
        FindObjectOfType<ProCamera2DShake>().Shake(0);
    }

    /// <summary>
    /// Runs only while TeacherMorningTime is Unassigned. On arrival her status becomes StartHouse
    /// and Alice gets portrait 2, and failHouse1 is scheduled only if AliceSchoolyard has
    /// succeeded.
    /// </summary>
    private void WalkToDollHouse()
    {
        if (QuestLog.GetQuestState("TeacherMorningTime") == QuestState.Unassigned)
        {
            SetLockDirection(false);
            environmentDataController.AddWait();
            WalkStraightLine(new Vector2(-1.761f, -0.935f), 0, () =>
            {
                SetLockDirection(true);
                UpdateNPCStatus("StartHouse");
                GetNPC("Alice").SetPortraitIndex(2);
                if (QuestLog.GetQuestState("AliceSchoolyard") == QuestState.Success)
                {
                    environmentDataController.AddAppleEvent(0, failHouse1, 1);
                }
                environmentDataController.RemoveWait();
            }, false, false);
        }
    }

    /// <summary>
    /// Focuses the camera on Cindy and opens the FailHouse1 conversation 0.5 s later.
    /// </summary>
    public void FailHouse1()
    {
        SetCameraToSelf();
        DelayStartInteract(0.5f, "FailHouse1");
    }

    public void RuinHouse1Inactive()
    {

    }

    private void EnableRandomResponses()
    {
        // Acts on the first KindergartenConversationControl found in the scene;
        // DisableRandomResponses below sets the same flag back to false.
        FindAnyObjectByType<KindergartenConversationControl>().SetRandomizeResponses(true);
    }

    private void DisableRandomResponses()
    {
        FindAnyObjectByType<KindergartenConversationControl>().SetRandomizeResponses(false);
    }

    /// <summary>
    /// Morning start event: walks to (1.4, -1) and opens MoveNugget, holding the wait until she
    /// arrives.
    /// </summary>
    private void ApproachEmmyForFlowers()
    {
        environmentDataController.AddWait();
        SetCameraToSelf();
        WalkStraightLine(new Vector2(1.4f, -1f), 0.75f, () =>
        {
            FireDialogue("MoveNugget");
            environmentDataController.RemoveWait();
        }, false, false);
    }

    private void StealFlowers()
    {
        environmentDataController.AddWait();
        // The Punch trigger below starts right away, without waiting for the pickup. The wait is
        // released in the pickup callback, which also gives Emmy portrait 4.
        SetPickupItem(GameObject.Find("BlueBouquet").transform, new Vector2(0.054f, 0.032f), new Vector3(0f, 0f, -96), () => { 
            environmentDataController.RemoveWait();
            GetNPC("Emmy").SetPortraitIndex(4);
            });
        SetAnimatorTrigger("Punch");
    }
    
    /// <summary>
    /// Walks to the watering can, turns to face it and sets status StealingWateringCan before the
    /// next dialogue. The wait ends in the arrival callback.
    /// </summary>
    private void StealWateringCan()
    {
        SetCameraToSelf();
        SetLockDirection(false);
        environmentDataController.AddWait();
        WalkToPoint(new Vector2(-0.958f, -0.089f), 0f, true, () => {
            SetDirection(true);
            SetLockDirection(true);
            NPCManager.Instance.GetNPC("Emmy").SetDirection(false);
            UpdateNPCStatus("StealingWateringCan");
            FireDialogue();
            environmentDataController.RemoveWait();
        });
    }

    private void GetWateringCan()
    {
        SetAnimatorTrigger("Fling");
        // flipX is cleared after HoldObject so the can's sprite is shown unmirrored in her hand.
        HoldObject(GameObject.Find("WateringCanProp").transform, new Vector2(0.034f, 0.016f), Vector3.zero);
        heldObject.GetComponent<SpriteRenderer>().flipX = false;
        SetPortraitIndex(0);
    }

    private void ReturnWithWateringCan()
    {
        SetLockDirection(false);
        // This and WalkToAliceShortVersion both end at (-1.901, -0.935) with facing locked. They
        // differ in the walk helper used and its duration argument.
        WalkToPoint(new Vector2(-1.901f, -0.935f), 0f, true, () =>
        {
            SetDirection(false);
            SetLockDirection(true);
        });
    }

    private void WalkToAliceShortVersion()
    {
        SetLockDirection(false);
        WalkStraightLine(new Vector2(-1.901f, -0.935f), 0.5f, () =>
        {
            SetDirection(false);
            SetLockDirection(true);
        }, true, false);
    }

    private void GetWateringCanFromPlayer()
    {
        // An item she already holds is reset before the watering can is taken.
        if (heldObject)
        {
            print("resetting object " + heldObject.transform.name);
            heldObject.ResetObject();
        }
        HoldObject(GameObject.Find("WateringCanProp").transform, new Vector2(0.034f, 0.016f), Vector3.zero);
        heldObject.GetComponent<SpriteRenderer>().flipX = false;
    }

    private void HitWithWateringCan()
    {
        // Marks Alice as the punch target with the WateringCanHit effect; Alice starts HitWithCan
        // 2 s later.
        SetPunchCharacter("Alice", "WateringCanHit");
        SetAnimatorTrigger("Punch");
        GetNPC("Alice").DelayStartInteract(2f, "HitWithCan");
    }

    private void RemoveGooFromHouse()
    {
        // HouseGoo is moved to local (0, 5) and the classroom watering can becomes interactable
        // again before the held can is dropped.
        GameObject.Find("HouseGoo").transform.localPosition = new Vector2(0, 5);
        GameObject.Find("WateringCanClassroom2").GetComponent<InteractableObjectBehavior>().SetInteractableObject(true);
        ResetHeldObject();
        if(QuestLog.GetQuestState("EmmySchoolyard") == QuestState.Success)
        {
            HoldObject(GameObject.Find("BlueBouquet").transform, new Vector2(0.054f, 0.032f), new Vector3(0f, 0f, -96), false);
            // Corrects a bouquet whose x scale is exactly -1 to (1, 1, 1); any other scale is left
            // as it is.
            if(heldObject.transform.localScale.x == -1)
            {
                heldObject.transform.localScale = Vector3.one;
            }
        }
    }

    private void WalkToEmmyLunch()
    {
        StartCoroutine(DelayWalkToEmmy());
    }

    /// <summary>
    /// The wait covers both the 0.5 s pause and the walk. On arrival Emmy is turned and locked, and
    /// StartEmmyLunch begins 0.25 s later.
    /// </summary>
    private IEnumerator DelayWalkToEmmy()
    {
        
        environmentDataController.AddWait();
        yield return new WaitForSeconds(0.5f);
        WalkStraightLine(new Vector2(1.161f, -0.612f), 0f, () => {
            GetNPC("Emmy").SetDirection(false);
            GetNPC("Emmy").SetLockDirection(true);
            DelayStartInteract(0.25f, "StartEmmyLunch");
            environmentDataController.RemoveWait();
        }, false, false);
    }

    private void TakeLunch()
    {
        SetAnimatorTrigger("Punch");
        StartCoroutine(DelayHoldLunch());
    }

    /// <summary>
    /// Runs 0.25 s after the Punch trigger: Emmy's lunch sprite is hidden and the copy on Cindy's
    /// child CindyLunchCarried is shown, all under a wait.
    /// </summary>
    private IEnumerator DelayHoldLunch()
    {
        environmentDataController.AddWait();
        yield return new WaitForSeconds(0.25f);
        GetNPC("Emmy").SetPortraitIndex(4);
        GameObject.Find("EmmyLunch").GetComponent<SpriteRenderer>().enabled = false;
        transform.Find("CindyLunchCarried").GetComponent<SpriteRenderer>().enabled = true;
        environmentDataController.RemoveWait();
    }

    private void ReturnWithSalad()
    {
        // Back at startPos, the carried lunch and the table lunch are hidden and the salad is
        // shown. Emmy then walks to where the player is at that moment and starts DontGetIt 0.25 s
        // after reaching it.
        WalkStraightLine(startPos, 0, () =>
        {
            transform.Find("CindyLunchCarried").GetComponent<SpriteRenderer>().enabled = false;
            GameObject.Find("CindyLunchOnTable").GetComponent<SpriteRenderer>().enabled = false;
            GameObject.Find("CindySaladOnTable").GetComponent<SpriteRenderer>().enabled = true;
            GetNPC("Emmy").SetLockDirection(false);
            GetNPC("Emmy").WalkToPoint(GetPlayerController().transform.position, 0f, true, () => {
                GetNPC("Emmy").DelayStartInteract(0.25f, "DontGetIt");
            }, true);
        }, true, false);
    }

    /// <summary>
    /// Three chained steps: walk to the bed, pick up BlueBouquet, then walk to (0.172, -0.6). The
    /// wait added here is released only at the end of the third callback.
    /// </summary>
    private void GetBlueFlowers()
    {
        environmentDataController.AddWait();
        WalkStraightLine(new Vector2(-0.975f, -0.847f), 0f, () => {
            SetPickupItem(GameObject.Find("BlueBouquet").transform, new Vector2(0.066f, 0.022f), new Vector3(0, 0, -30), ()=> {
                WalkStraightLine(new Vector3(0.172f, -0.6f), 0, () =>
                {
                    environmentDataController.AddNextAppleEvent(blueFlowersRecess);
                    NPCManager.Instance.GetNPC("Emmy").UpdateNPCStatus("GaveBlueFlowers");
                    NPCManager.Instance.GetNPC("Emmy").FireDialogue();
                    UpdateNPCStatus("HasBlueFlowers");
                    environmentDataController.RemoveWait();
                }, true, false);
            });
            // These run as soon as the pickup starts, not after it finishes; the blue flower bed
            // stops being interactable.
            SetAnimatorTrigger("Punch");
            SetDirection(false);
            GameObject.Find("FlowerBedFlowersBlue").GetComponent<InteractableObjectBehavior>().SetInteractableObject(false);
        }, true, false);
    }

    /// <summary>
    /// Same chain as GetBlueFlowers but with no wait. If EmmyLunch has succeeded the chain stops
    /// after the pickup and TakingThese opens instead of the walk to Emmy.
    /// </summary>
    private void GetRedFlowers()
    {
        WalkStraightLine(new Vector2(-1.33f, -0.9f), 0f, () => {
            SetPickupItem(GameObject.Find("RedBouquet").transform, new Vector2(0.055f, 0.027f), new Vector3(0, 0, -26), () => {
                if(QuestLog.GetQuestState("EmmyLunch") == QuestState.Success)
                {
                    GetNPC("Emmy").SetDirection(false);
                    DelayStartInteract(0.5f, "TakingThese");
                    return;
                }
                WalkStraightLine(new Vector3(0.172f, -0.6f), 0, () =>
                {
                    GetNPC("Emmy").FireDialogue("GaveRedFlowers");
                    UpdateNPCStatus("HasRedFlowers");
                }, true, false);
            });
            SetAnimatorTrigger("Punch");
            SetDirection(false);
            GameObject.Find("FlowerBedFlowersRed").GetComponent<InteractableObjectBehavior>().SetInteractableObject(false);
        }, true, false);
    }

    /// <summary>
    /// Sets the end state of the red-flower theft directly, with no walk or animation: bed
    /// disabled, bouquet held, status StoleRedAlready and position (1.535, -1.021).
    /// </summary>
    private void SetStoleFlowers()
    {
        GameObject.Find("FlowerBedFlowersRed").GetComponent<InteractableObjectBehavior>().SetInteractableObject(false);
        HoldObject(GameObject.Find("RedBouquet").transform, new Vector2(0.055f, 0.027f), new Vector3(0, 0, -26), false);
        UpdateNPCStatus("StoleRedAlready");
        SetPosition(new Vector2(1.535f, -1.021f));
    }

    /// <summary>
    /// Sets status StartPoison and opens the conversation 0.5 s later.
    /// </summary>
    public void GetPoisonedPlayground()
    {
        SetCameraToSelf();
        UpdateNPCStatus("StartPoison");
        DelayStartInteract(0.5f);
    }

    /// <summary>
    /// Puts Cindy into status Seizing, which DieFromPoisonRecess and DieFromPoisonInactive check.
    /// It also queues dieAtRecess, moves the Teacher to (-0.4, -0.75), lets her leave recess and
    /// sets her status to CindyDying.
    /// </summary>
    public void GetPoisonedInactive()
    {
        foam.Play();
        SetAnimatorTrigger("Decapitation");
        SetAnimatorTrigger("Squirm");
        SetDirection(false);
        SetLockDirection(true);
        SetPortraitIndex(2);
        UpdateNPCStatus("Seizing");
        GetNPC("Emmy").UpdateNPCStatus("CindySeizing");
        environmentDataController.AddNextAppleEvent(dieAtRecess);
        GetNPC("Teacher").SetPosition(new Vector3(-0.4f, -0.75f));
        FindAnyObjectByType<Teacher>().SetCanLeaveRecess(true);
        GetNPC("Teacher").UpdateNPCStatus("CindyDying");
    }

    /// <summary>
    /// Plays the same seizure visuals as GetPoisonedInactive, but leaves Cindy's status unchanged
    /// and hands over to the Teacher's StartCindyFeint after 0.5 s.
    /// </summary>
    private void Feint()
    {
        foam.Play();
        SetDirection(false);
        SetLockDirection(true);
        SetAnimatorTrigger("Decapitation");
        SetAnimatorTrigger("Squirm");
        SetPortraitIndex(2);
        GetNPC("Teacher").DelayStartInteract(0.5f, "StartCindyFeint");
        if(environmentDataController.GetCurrentTime() == TimePeriod.RecessTime)
        {
            environmentDataController.AddNextAppleEvent(dieAtRecess);
        }
    }

    public void StopFoam()
    {
        foam.Stop();
    }

    /// <summary>
    /// Marks Cindy dead first, whatever her status, then reads Status from the Lua actor table.
    /// Seizing plays the slowing death under a wait, and Exploded sends the Teacher to CindyDied
    /// after 1 s. Any other status does nothing more.
    /// </summary>
    public void DieFromPoisonRecess()
    {
        SetDead(true);
        if (DialogueLua.GetActorField("Cindy", "Status").asString == "Seizing")
        {
            SetCameraToSelf();
            environmentDataController.AddWait();
            StartCoroutine(SlowAnimatorDie());
        }
        else if (DialogueLua.GetActorField("Cindy", "Status").asString == "Exploded")
        {
            NPCManager.Instance.GetNPC("Teacher").UpdateNPCStatus("CindyDied");
            NPCManager.Instance.GetNPC("Teacher").DelayStartInteract(1f);
        }
    }

    /// <summary>
    /// Acts only when Status is Seizing. It freezes the animator at once and undoes the Teacher
    /// changes made in GetPoisonedInactive.
    /// </summary>
    public void DieFromPoisonInactive()
    {
        if (DialogueLua.GetActorField("Cindy", "Status").asString == "Seizing")
        {
            SetDead(true);
            animator.speed = 0;
            UpdateNPCStatus("DeadFromPoison");
            NPCManager.Instance.GetNPC("Teacher").UpdateNPCStatus("None");
            NPCManager.Instance.GetNPC("Teacher").SetToStartPos();
            FindAnyObjectByType<Teacher>().SetCanLeaveRecess(false);
            SetPortraitIndex(4);
            StopFoam();
        }
    }

    /// <summary>
    /// Lowers animator.speed from 1.00 to 0.01 by 0.01 per frame over 100 frames (i = 50 gives
    /// 0.5), then freezes it at 0. Its RemoveWait closes the wait added in DieFromPoisonRecess.
    /// </summary>
    private IEnumerator SlowAnimatorDie()
    {
        for(int i = 100; i > 0; i--)
        {
            animator.speed = i * 0.01f;
            yield return null;
        }
        animator.speed = 0;
        environmentDataController.RemoveWait();
        NPCManager.Instance.GetNPC("Teacher").UpdateNPCStatus("CindyDied");
        NPCManager.Instance.GetNPC("Teacher").FireDialogue();
        UpdateNPCStatus("DeadFromPoison");
        SetPortraitIndex(4);
        StopFoam();
    }
    
    public void SetRubySlippers()
    {
        foot1.sprite = rubySlipper;
        foot2.sprite = rubySlipper;
    }

    /// <summary>
    /// The wait added here is released by PunchFelixCoroutine; Agnes's status is set right away,
    /// without waiting for the coroutine.
    /// </summary>
    private void WaitPunchFelixOz()
    {
        environmentDataController.AddWait();
        StartCoroutine(PunchFelixCoroutine());
        NPCManager.Instance.GetNPC("Agnes").UpdateNPCStatus("PunchFelix");
    }

    private IEnumerator PunchFelixCoroutine()
    {
        // RemoveWait below comes 0.6 s after the walk starts, not from the walk callback, so the
        // wait lasts about 2.6 s in total.
        yield return new WaitForSeconds(2f);
        SetDirection(false);
        SetLockDirection(true);
        WalkStraightLine(new Vector2(-0.359f, -0.994f), 0.5f, ()=> {
            SetPunchCharacter("Felix", "BasicHit");
            SetAnimatorTrigger("Punch");
            NPCManager.Instance.GetNPC("Agnes").FireDialogue();
        }, false, false);
        yield return new WaitForSeconds(0.6f);
        environmentDataController.RemoveWait();
    }

    private void WalkToAgnes()
    {
        SetLockDirection(false);
        WalkStraightLine(new Vector3(-0.4f, -0.753f), 0.5f, () => {
            SetDirection(true);
        }, true, false);
    }

    private void DropHouse()
    {
        // Slides the doll house to (-0.475, -0.623) over 0.5 s with linear easing. When it
        // finishes, the house drops, Bang plays, the Teacher gets bloody sprites and Cindy is set
        // dead.
        DollHouseDropBehavior dollHouse = FindAnyObjectByType<DollHouseDropBehavior>();
        dollHouse.transform.DOMove(new Vector2(-0.475f, -0.623f), 0.5f).SetEase(Ease.Linear).OnComplete(()=> {
            dollHouse.DropTheHouse();
            SFXManager.instance.PlayEnvironmentSFX("Bang");
            FindAnyObjectByType<Teacher>().SetBloodySprites();
            SetDead();
        });
        // Scheduled 2 s from this call, not from the end of the tween.
        NPCManager.Instance.GetNPC("Agnes").DelayStartInteract(2f);
    }

    /// <summary>
    /// Two walks in sequence: Cindy reaches (0.9, -0.7), then Carla walks to this object's startPos
    /// value. The wait is released only after Carla arrives and AtFelix is scheduled.
    /// </summary>
    private void WalkToFelix()
    {
        SetLockDirection(false);
        environmentDataController.AddWait();
        WalkStraightLine(new Vector2(0.9f, -0.7f), 0f, () => {
            SetLockDirection(true);
            GetNPC("Felix").SetDirection(false);
            GetNPC("Felix").SetLockDirection(true);
            GetNPC("Carla").WalkStraightLine(startPos, 0.5f, () =>
            {
                GetNPC("Carla").SetPortraitIndex(0);
                GetNPC("Carla").SetDirection(false);
                DelayStartInteract(0.5f, "AtFelix");
                environmentDataController.RemoveWait();
            }, false, false);
        }, false, false);
    }

    /// <summary>
    /// On arrival at the rock pit her status becomes AtRockPit, Felix's facing is unlocked and
    /// Carla starts HelpedEmmy 0.5 s later, with the wait held until then.
    /// </summary>
    private void WalkToRocks()
    {
        SetLockDirection(false);
        environmentDataController.AddWait();
        WalkStraightLine(new Vector2(1f, -1.025f), 0f, () =>
        {
            UpdateNPCStatus("AtRockPit");
            GetNPC("Felix").SetLockDirection(false);
            GetNPC("Carla").DelayStartInteract(0.5f, "HelpedEmmy");
            SetDirection(false);
            environmentDataController.RemoveWait();
        }, false, false);
    }

    /// <summary>
    /// Throws the held bouquet, enables StompedBouquet and resets the held item, then walks beside
    /// it and starts stomping. The wait ends when stomping begins.
    /// </summary>
    private void StompFlowers()
    {
        environmentDataController.AddWait();
        SetLockDirection(false);
        SetDirection(true);
        ThrowObject(new Vector3(-0.732f, -0.752f), 0.25f, () => {
            GameObject.Find("StompedBouquet").GetComponent<InteractableObjectBehavior>().SetInteractableObject(true);
            heldObject.ResetObject();
            WalkStraightLine(new Vector2(-0.796f, -0.718f), 1.5f, ()=> { 
                SetPortraitIndex(6);
                SetLockDirection(true);
                FireDialogue("StartStomping");
                SetAnimatorTrigger("Stomp");
                environmentDataController.RemoveWait();
                StartCoroutine(DelayStompSwitch());
            }, false, false);
        });
    }

    private IEnumerator DelayStompSwitch()
    {
        // Changes StompedBouquet to sprite 0 half a second into the Stomp animation.
        yield return new WaitForSeconds(0.5f);
        GameObject.Find("StompedBouquet").GetComponent<InteractableObjectBehavior>().SetSprite(0);
    }

    /// <summary>
    /// Once Cindy reaches (1.535, -1.021), Emmy unlocks, walks to (-1.952, -0.922) and starts
    /// GottaGo 0.5 s after arriving.
    /// </summary>
    private void WalkAwayFromEmmy()
    {
        SetLockDirection(false);
        WalkToPoint(new Vector2(1.535f, -1.021f), 0, true, () => { 
            GetNPC("Emmy").SetLockDirection(false);
            GetNPC("Emmy").WalkStraightLine(new Vector2(-1.952f, -0.922f), 0f, () => {
                GetNPC("Emmy").DelayStartInteract(0.5f, "GottaGo");
            }, true, false);
        }, false);
    }

    /// <summary>
    /// After EmmyRecess succeeds, the walk home is replaced by a walk using 60% of the duration (2
    /// gives 1.2) that ends in WhatGives, and the method returns before the base walk. Otherwise
    /// only the base walk runs.
    /// </summary>
    public override void WalkHomeEndDay(float duration)
    {
        if (QuestLog.GetQuestState("EmmyRecess") == QuestState.Success)
        {
            NPCManager.Instance.SetCameraToNPC(new string[] { "Emmy", "Cindy" });
            WalkToPoint(new Vector2(-0.647f, -0.572f), duration * 0.6f, false, () => {
                SetPortraitIndex(6);
                SetDirection(true);
                SetLockDirection(true);
                FireDialogue("WhatGives");
                environmentDataController.RemoveWait();
            }, false);
            return;
        }
        base.WalkHomeEndDay(duration);
    }

    /// <summary>
    /// Extends the camera bounds by 1.5 and walks to (1.775, 0.167). On arrival the camera moves to
    /// Emmy and is locked once DontGetYou fires.
    /// </summary>
    private void WalkToEmmyEndDay()
    {
        SetCameraToSelf();
        EnvironmentManager.Instance.OverrideCameraBoundries(1.5f);
        WalkToPoint(new Vector2(1.775f, 0.167f), 0f, true, () => { 
            FireDialogue("DontGetYou");
            GetNPC("Emmy").SetCameraToSelf();
            NPCManager.Instance.SetLockCamera(true); 
        }, false);
    }

    /// <summary>
    /// Alternates on each call: the first (greenHit true) plays GetHit with portrait 10, the next
    /// plays GetHitBack, and so on.
    /// </summary>
    public void GetHitByPlant()
    {
        if (greenHit)
        {
            SetAnimatorTrigger("GetHit");
            SetPortraitIndex(10);
        }
        else
        {
            SetAnimatorTrigger("GetHitBack");
        }
        greenHit = !greenHit;
    }

    /// <summary>
    /// Activates CindyExplosionCatcher and moves Cindy into the schoolyard at her current local
    /// position, then picks the flight from greenHit.
    /// </summary>
    public void GetThrown()
    {
        GameObject.Find("CindyExplosionCatcher").GetComponent<TimePeriodObjectDisabler>().SetObjectActive(true);
        ChangeRoom(Room.Schoolyard, transform.localPosition);
        if (greenHit)
        {
            StartCoroutine(GetThrownCoroutine());
        }
        else
        {
            StartCoroutine(GetThrownAgain());
        }
    }

    private IEnumerator GetThrownCoroutine()
    {
        // Flipped here so the next throw takes GetThrownAgain.
        greenHit = !greenHit;
        transform.DOLocalRotate(new Vector3(0, 0, 30), 0.45f);
        sp1.enabled = true;
        // The first phase moves sp1 from 0 to about 0.5 while f runs up to 0.2 s (f = 0.1 gives
        // 0.25), alongside the 30 degree rotation tween.
        for(float f = 0; f < 0.2f; f += Time.deltaTime)
        {
            sp1.SetPercent(f / 0.4f);
            yield return null;
        }
        FindObjectOfType<ProCamera2DShake>().Shake(2);
        SFXManager.instance.PlayEnvironmentSFX("ConcreteThud");
        GameObject.Find("CindyHeadBloodStream").GetComponent<ParticleSystem>().Play();
        GameObject.Find("WallSpatterSchoolyard").GetComponent<SpriteRenderer>().enabled = true;
        GameObject.Find("CindyHeadBonk").GetComponent<ParticleSystem>().Play();
        SetPortraitIndex(12);

        bool setCrawling = false;
        transform.DOLocalRotate(Vector3.zero, 0.25f);
        for (float f = 0; f < 0.3f; f += Time.deltaTime)
        {
            // The second phase maps 0 to 0.3 s onto 0.5 to 1 (f = 0.15 gives 0.75). Crawling is
            // switched on once, on the first frame past 0.15 s.
            sp1.SetPercent(f / 0.3 * 0.5 + 0.5);
            if(!setCrawling && f > 0.15f)
            {
                setCrawling = true;
                SetAnimatorBool("Crawling", true);
                SetAnimatorBool("OverrideWalk", true);
                SetAnimatorTrigger("CrawlIdle");
            }
            yield return null;
        }

        SFXManager.instance.PlayEnvironmentSFX("BasicHit");
        sp1.enabled = false;
        SetShadow(true);
        // After a 1 s pause she moves to (1.775, 0.167) over 2 s and says AllOfThis, which
        // releases the wait.
        yield return new WaitForSeconds(1f);
        WalkToPoint(new Vector2(1.775f, 0.167f), 2f, true, () => { FireDialogue("AllOfThis"); 
            environmentDataController.RemoveWait();
        }, false);
    }

    private IEnumerator GetThrownAgain()
    {
        // Waits one frame before the flight begins.
        yield return null;
        float duration = 0.33f;
        transform.DORotate(new Vector3(0, 0, -20), duration);
        sp2.enabled = true;
        // Three 0.33 s legs cover thirds of the spline, 0 to 0.33, 0.33 to 0.66 and 0.66 to 0.99,
        // rotating to -20, 30 and then 0 degrees. f = 0.165 in the first leg gives 0.165.
        for (float f = 0; f < duration; f += Time.deltaTime)
        {
            sp2.SetPercent(f / duration * 0.33f);
            yield return null;
        }
        SFXManager.instance.PlayEnvironmentSFX("WindowThud", 4);
        GameObject.Find("WindowCrackSchoolyard").GetComponent<SpriteRenderer>().enabled = true;
        GameObject.Find("CindyHeadBonk").GetComponent<ParticleSystem>().Play();
        FindObjectOfType<ProCamera2DShake>().Shake(2);

        transform.DORotate(new Vector3(0, 0, 30), duration);
        for (float f = 0; f < duration; f += Time.deltaTime)
        {
            sp2.SetPercent(f / duration * 0.33f + 0.33f);
            yield return null;
        }
        SFXManager.instance.PlayEnvironmentSFX("BasicHit", 4);

        transform.DORotate(new Vector3(0, 0, 0), duration);
        bool setFallDown = false;
        for (float f = 0; f < duration; f += Time.deltaTime)
        {
            sp2.SetPercent(f / duration * 0.33f + 0.66f);
            // FallDown is triggered only once, on the first frame of the last leg past 0.16 s.
            if(f > 0.16f && !setFallDown)
            {
                print("falldown");
                SetAnimatorTrigger("FallDown");
                setFallDown = true;
            }
            yield return null;
        }

        SFXManager.instance.PlayEnvironmentSFX("BasicHit", 4);
        // The last leg stops just short of the end, so the position is set to exactly 1 before sp2
        // is turned off.
        sp2.SetPercent(1);
        sp2.enabled = false;
        yield return new WaitForSeconds(0.5f);
        FireDialogue("JustA");
        environmentDataController.RemoveWait();
    }

    public void GetLifted() 
    {
        // Moves to (1.831, 0.4) and resets Emmy to portrait 0 on arrival.
        WalkStraightLine(new Vector3(1.831f, 0.4f), 1f, ()=> { 
            GetNPC("Emmy").SetPortraitIndex(0); 
        }, false, false);
    }
}
