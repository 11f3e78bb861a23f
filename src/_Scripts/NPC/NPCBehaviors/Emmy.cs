/*
 * Drives one NPC's scripted schoolday. On each time-period change it reads Dialogue System quest
 * states and Lua variables to choose her room, held bouquet, portrait and status. The rest of the
 * methods are staged actions that chain walks, item pickups and timed coroutines, and many of them
 * hold the shared environmentDataController between an AddWait and a matching RemoveWait while
 * they run. The final-arc region moves two plant monsters through spawn, attacks, eating and
 * despawn, and most of its timed steps end by firing the next dialogue entry.
 */
using DG.Tweening;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.EventSystems;
using PixelCrushers.DialogueSystem.Wrappers;
using Com.LuisPedroFonseca.ProCamera2D;
using UnityEngine.Events;
using System.Collections;

public class Emmy : NPCBehavior
{
    /// <summary>
    /// Queued as the next apple event by GetBookFromShelf once she reaches the shelf.
    /// </summary>
    [SerializeField] AppleEvent bringBook;
    /// <summary>
    /// Queued by PlaceCarrotOnDirt with an extra argument of 1.
    /// </summary>
    [SerializeField] AppleEvent moveRabbitToCarrot;
    /// <summary>
    /// Used by the final-arc coroutines without null checks, so these steps need both monsters
    /// assigned in the inspector.
    /// </summary>
    [SerializeField] PlantMonsterBehavior greenMonster;
    [SerializeField] PlantMonsterBehavior orangeMonster;

    /// <summary>
    /// Only read and incremented by TestPrint.
    /// </summary>
    int Testx;
    public override void OnTimePeriodUpdated()
	{			//Called every time the time shifts, and updates position accordingly

		base.OnTimePeriodUpdated();
        // Clears any rotation left over from earlier tweens before this period's branch places
        // her.
        transform.eulerAngles = Vector3.zero;

        switch (environmentDataController.GetCurrentTime())
		{
			case TimePeriod.MorningTime:
                // The schoolyard success is checked first, so the bouquet pose wins over the
                // black-eye portrait. If neither matches, break leaves her as the base update set
                // her.
                if (QuestLog.GetQuestState("EmmySchoolyard") == QuestState.Success)
				{
					HoldObject(GameObject.Find("BlueBouquet").transform, new Vector2(0.066f, 0.022f), new Vector3(0, 0, 340));
                    SetPortraitIndex(0);
                    return;
				}
				else if (DialogueLua.GetVariable("NPC.EmmyBlackEye").AsBool)
				{
					SetPortraitIndex(2);
					return;
				}
                break;
			case TimePeriod.LunchTime:
				// Branches are tested in order: her own morning quest succeeded, then still
				// active, then the final morning quest succeeded.
				if (QuestLog.GetQuestState("EmmyMorningTime") == QuestState.Success)
				{
                    HoldObject(GameObject.Find("BlueBouquet").transform, new Vector2(0.066f, 0.022f), new Vector3(0, 0, -90));
                    return;
				}
                else if (QuestLog.GetQuestState("EmmyMorningTime") == QuestState.Active)
				{
					SetInBathroom();
					return;
				}
                else if (QuestLog.GetQuestState("FinalMorningTime") == QuestState.Success)
				{
					// Uses the start point keyed by SchoolyardTime, not LunchTime, and turns the
					// GardenBlock collider back on. RunFromRuinedGarden and WalkToNurse turn it
					// off.
					ChangeRoom(Room.Schoolyard, startPoints[TimePeriod.SchoolyardTime].localPosition);
					UpdateNPCStatus("AllGood");
                    GameObject.Find("GardenBlock").GetComponent<BoxCollider2D>().enabled = true;
				}
				break;
			case TimePeriod.RecessTime:
                // Davey's morning success is checked before any of her own quests, so it overrides
                // them at recess.
                if (QuestLog.GetQuestState("DaveyMorningTime") == QuestState.Success)
				{
					// Make Emmy still go to Carla
					UpdateNPCStatus("StartCarla");
					GetNPC("Emmy").SetLockDirection(true);
				}
				else if (QuestLog.GetQuestState("EmmyMorningTime") == QuestState.Success)
				{
					HoldObject(GameObject.Find("BlueBouquet2").transform, new Vector2(0.066f, 0.022f), new Vector3(0, 0, -90));
                    if (QuestLog.GetQuestState("EmmyLunch") == QuestState.Success)
					{
                        // After lunch success she holds the second bouquet and a Playground start
                        // event queues the "CantTake" interaction with a 0.5 delay. Without lunch
                        // success she only gets the "JustTake" status.
                        environmentDataController.AddStartEvent(() => DelayStartInteract(0.5f, "CantTake"), Room.Playground);
                    }
                    else
						UpdateNPCStatus("JustTake");
				}
				else if (QuestLog.GetQuestState("EmmyMorningTime") == QuestState.Active)
                {
                    SetInBathroom();
                }
                else if (DialogueLua.GetVariable("Env.GardenDestroyed").asBool)
                {
                    SetPortraitIndex(4);
                }
				// Runs after every recess branch, including when none matched, so her facing is
				// locked for all of recess.
				SetLockDirection(true);
                break;
            case TimePeriod.EndTime:
                // The same EmmyRecess check appears in WalkHomeEndDay, which skips her walk home
                // in this case.
                if (QuestLog.GetQuestState("EmmyRecess") == QuestState.Success)
                {
                    SetPosition(new Vector2(1.881f, 0.343f));
                    SetDirection(false);
                    SetCameraToSelf();
                }
                break;
        }
    }

	void WalkToNurse()
	{
        // Everything in the callback waits until she reaches the exit point. Then she moves to the
        // nurse's office, the garden block is turned off, and the Nurse's status, facing, bandage
        // loop and position are set.
        WalkToPoint(new Vector3(-0.871f, 0.146f), 2f, false, () =>
        {
            ChangeRoom(Room.NurseOffice, new Vector2(1.744f, -0.11f));
            GameObject.Find("GardenBlock").GetComponent<BoxCollider2D>().enabled = false;
            UpdateNPCStatus("GettingEyepatch");
            GetNPC("Nurse").UpdateNPCStatus("StartEyepatch");
            GetNPC("Nurse").SetDirection(true);
            GetNPC("Nurse").SetAnimatorBool("BandageLoop", true);
            GetNPC("Nurse").SetPosition(new Vector2(1.575f, -0.088f));
            SetDirection(false);
            SetLockDirection(true);
        });
	}

	void GetOffCounter()
	{
		// This wait is released only at the end of JumpOffCounterRoutine, about two seconds later,
		// just before the Nurse's dialogue fires.
		environmentDataController.AddWait();
		NPCManager.Instance.SetCameraToNPC("Emmy");
        SetColliders(false);
		StartCoroutine(JumpOffCounterRoutine());
	}

	IEnumerator JumpOffCounterRoutine()
	{
		SetAnimatorTrigger("Jump");

		// First jump: rotation tweens to zero over 0.5 s and the shadow is enabled when it
		// completes. The second jump drops local Y to -0.182.
		transform.DORotate(new Vector3(0, 0, 0), 0.5f).SetEase(Ease.Linear).OnComplete(() => { shadow.enabled = true; });

		yield return new WaitForSeconds(1);

		SetAnimatorTrigger("Jump");

		transform.DOLocalMoveY(-0.182f, 0.5f).SetEase(Ease.Linear);

		yield return new WaitForSeconds(1);
		environmentDataController.RemoveWait();
		NPCManager.Instance.GetNPC("Nurse").FireDialogue();
	}

    void EmmyWalkAwayFromNurse()
    {
        WalkToPoint(new Vector3(2.257f, -0.082f), 1, false);
    }

	/// <summary>
	/// Turns back on the colliders that GetOffCounter turned off. It snaps her to the point
	/// EmmyWalkAwayFromNurse walks to, so she ends in the same place whether or not that walk ran.
	/// </summary>
	public void FinishEmmyEyepatchInactive()
	{
		SetColliders(true);
        SetPosition(new Vector3(2.257f, -0.082f));
    }

    void RunFromRuinedGarden()
	{
        GameObject.Find("GardenBlock").GetComponent<BoxCollider2D>().enabled = false;
		WalkToAccessPoint(Room.Hallway, 1.5f, false, () =>
		{
            // The apple count picks the route. With 3 or more she gets StartFlowerGarden now.
            // Below 3 she is moved to the Playground and a Hallway start event is added, which
            // later re-places her.
            if (environmentDataController.GetCurrentApple() < 3)
            {
                AddHallwayStart();
                ChangeRoom(Room.Playground, new Vector2(-1.293f, -0.7f));
                return;
            }
            else
            {
                ChangeRoom(Room.Playground, new Vector2(-1.293f, -0.7f));
                UpdateNPCStatus("StartFlowerGarden");
            }
        });
	}

	void AddHallwayStart()
	{
		// The apple count is read when the Hallway start event fires, not when it is registered.
		// With 2 she walks there with Regis. With 0 or 1 both are placed in the Playground
		// directly.
		environmentDataController.AddStartEvent(() => {
			if (environmentDataController.GetCurrentApple() == 2)
			{
				StartCoroutine(GoToPlaygroundWithRegis());
				return;
			}
			ChangeRoom(Room.Playground, new Vector2(-1.293f, -0.884f));
			UpdateNPCStatus("StartFlowerGarden");
            GetNPC("Regis").ChangeRoom(Room.Playground, new Vector2(0.96f, -0.474f));
            return;
        }, Room.Hallway);
    }

    /// <summary>
    /// Regis starts walking first and Emmy follows 0.5 s later. The wait is released only in Emmy's
    /// callback, so Regis's arrival is not waited for.
    /// </summary>
    IEnumerator GoToPlaygroundWithRegis()
    {
        environmentDataController.AddWait();
        GetNPC("Regis").EnterRoomFromAccessPoint(Room.Hallway, Room.Office);
        GetNPC("Regis").WalkToAccessPoint(Room.Playground, 0f, false, () => {
            GetNPC("Regis").ChangeRoom(Room.Playground, new Vector2(0.96f, -0.474f));
            });
        yield return new WaitForSeconds(0.5f);
        EnterRoomFromAccessPoint(Room.Hallway, Room.Office);
        WalkToAccessPoint(Room.Playground, 0f, false, () => {
            ChangeRoom(Room.Playground, new Vector2(-1.293f, -0.884f));
            UpdateNPCStatus("StartFlowerGarden");
            environmentDataController.RemoveWait();
            });
    }

	void HideWateringCan()
	{
		GameObject.Find("WateringCanClassroom").GetComponent<InteractableObjectBehavior>().SetInteractableObject(false);
        GameObject.Find("WateringCanClassroom2").GetComponent<InteractableObjectBehavior>().SetInteractableObject(false);
    }

	/// <summary>
	/// Skipped when the schoolyard quest succeeded, which matches the morning branch that gives her
	/// the bouquet then.
	/// </summary>
	public void MorningTimeWalk()
	{
		if (QuestLog.GetQuestState("EmmySchoolyard") != QuestState.Success)
		{
			WalkToFlowerBox();
			return;
		}
	}

	/// <summary>
	/// Three exclusive paths tried in order: black eye, watering can already taken, default. Each
	/// one releases its wait in its own walk callback.
	/// </summary>
	void WalkToFlowerBox()
	{
		if (DialogueLua.GetVariable("NPC.EmmyBlackEye").asBool)
		{
			environmentDataController.AddWait();
			WalkToPoint(new Vector2(-0.25f, -0.3f), 0f, false, () =>
			{
				environmentDataController.RemoveWait();
				SetAnimatorTrigger("Splash");
				UpdateNPCStatus("TookPill");
            });
            return;
		}
		else if (DialogueLua.GetVariable("Env.TookWateringCan").asBool)
		{
			environmentDataController.AddWait();
			WalkToPoint(new Vector2(-0.821f, -0.099f), 0f, false, () =>
			{
				environmentDataController.RemoveWait();
				UpdateNPCStatus("TookWateringCan");
            });
            return;
        }
		environmentDataController.AddWait();
		WalkToPoint(new Vector2(-1.06f, -0.079f), 0f, true, () =>
		{
			environmentDataController.RemoveWait();
			UpdateNPCStatus("AtFlowerBox");
            // Once the can is picked up, the classroom can stops being interactable. After 0.5 s
            // she walks to (-0.821, -0.099), the same point ReturnToPlantBox and ReturnWater use.
            SetPickupItem(GameObject.Find("WateringCanProp").transform, new Vector2(0.034f, 0.016f), new Vector3(0,0,0), () =>
            {
                GameObject.Find("WateringCanClassroom").GetComponent<InteractableObjectBehavior>().SetInteractableObject(false);
                SetDirection(true);
                StartCoroutine(DelayWalkToFlowerPoint());
            });
            SetAnimatorTrigger("Punch");
        });
    }

	void ReturnToPlantBox()
	{
		environmentDataController.AddWait();
		SetLockDirection(false);
		WalkToPoint(new Vector2(-0.821f, -0.099f), 0f, false, () =>
		{
			environmentDataController.RemoveWait();
        });
    }

	void WalkToPlayerAfterFlowers()
	{
		environmentDataController.AddWait();
		StartCoroutine(DelayWalkPlayerFlowers());
	}

	/// <summary>
	/// The wait from WalkToPlayerAfterFlowers is held through the one-second pause and the walk,
	/// and is released once "DontGetIt" is queued.
	/// </summary>
	IEnumerator DelayWalkPlayerFlowers()
	{
		yield return new WaitForSeconds(1f);
		WalkToPoint(new Vector2(1.3f, -0.7f), 0f, true, () =>
		{
			DelayStartInteract(0.5f, "DontGetIt");
			environmentDataController.RemoveWait();
		});
	}

	/// <summary>
	/// No wait is held here. When she arrives the shelf book sprite is hidden and bringBook is
	/// queued.
	/// </summary>
	void GetBookFromShelf()
	{
		WalkToPoint(new Vector2(-2.02f, -0.08f), 3f, true, () => {
			GameObject.Find("JackBookOnShelf").GetComponent<SpriteRenderer>().enabled = false;
			environmentDataController.AddNextAppleEvent(bringBook);
            UpdateNPCStatus("AtBookcase");
        });
	}

	/// <summary>
	/// The Teacher is turned, locked and given a status before "HeyMs" fires, and the wait is
	/// released after that.
	/// </summary>
	public void BringBookToTeacher()
	{
		environmentDataController.AddWait();
		SetCameraToSelf();
		WalkToPoint(new Vector2(1.184f, -0.026f), 3f, false, () => {
			SetLockDirection(true);
			GetNPC("Teacher").SetDirection(false);
			GetNPC("Teacher").SetLockDirection(true);
            GetNPC("Teacher").UpdateNPCStatus("WaitingForBeanstalk");
			FireDialogue("HeyMs");
			environmentDataController.RemoveWait();
		});
	}

	IEnumerator DelayWalkToFlowerPoint()
	{
		yield return new WaitForSeconds(0.5f);
		WalkToPoint(new Vector2(-0.821f, -0.099f), 0f, false);
	}

	void LeaveFlowerBox()
	{
        UpdateNPCStatus("WateringCanStolen");
        WalkToPoint(new Vector2(0.832f, -0.011f), 0f, false, () =>
        {
            SetLockDirection(true);
        });
	}

	void HoldBlueFlowersAgain()
	{
		HoldObject(GameObject.Find("BlueBouquet2").transform, new Vector2(0.066f, 0.022f), new Vector3(0, 0, -120));
        if (heldObject.transform.localScale.x == -1)
        {
            // Can be dropped on the ground
            heldObject.transform.localScale = Vector3.one;
        }
        SetPortraitIndex(0);
    }

    /// <summary>
    /// Adjusts heldObject directly, so it assumes an object is already held.
    /// </summary>
    void RepositionCan()
    {
        heldObject.transform.localPosition = new Vector2(0.034f, -0.011f);
        heldObject.transform.localEulerAngles = new Vector3(0, 0, 270);
    }

	void WalkToWaterBeep()
	{
		environmentDataController.AddWait();
		WalkToPoint(new Vector3(-0.281f, 0.079f), 0f, false, () =>
		{
			SetLockDirection(true);
            DelayStartInteract(0.5f, "HateWasting");
            environmentDataController.RemoveWait();
        });
    }

    /// <summary>
    /// None of these steps holds a wait. The water animation starts now, the plant is watered at
    /// 0.75 s, and "TakesCare" is queued with a 3 delay.
    /// </summary>
    void PourWater()
	{
		SetAnimatorTrigger("Water");
		StartCoroutine(DelayWater());
		DelayStartInteract(3f, "TakesCare");
	}

	IEnumerator DelayWater()
	{
		yield return new WaitForSeconds(0.75f);
		GameObject.Find("BeepBoopClassroom").GetComponent<BeepBoopBehavior>().Watered();
	}

	void ReturnWater()
	{
		SetLockDirection(false);
		environmentDataController.AddWait();
		WalkToPoint(new Vector2(-0.821f, -0.099f), 0f, false, () =>
		{
			DelayStartInteract(0.5f, "FoundThis");
			environmentDataController.RemoveWait();
        });
    }

	void TestPrint()
	{
		Debug.Log("I see " + Testx);
		Testx++;
	}

	/// <summary>
	/// Used at lunch and recess while EmmyMorningTime is active. It moves her behind other sprites
	/// with sorting override -1 and makes Stall1 interactable.
	/// </summary>
	void SetInBathroom()
	{
		ChangeRoom(Room.Bathroom, new Vector2(0.652f, -0.2f));
		SetPortraitIndex(4);
		OverrideSortingGroup(-1);
		GameObject.Find("Stall1").GetComponent<InteractableObjectBehavior>().SetInteractableObject(true);
	}

    void PlaceCarrotOnDirt()
    {
        environmentDataController.AddNextAppleEvent(moveRabbitToCarrot, 1);
    }

    /// <summary>
    /// When EmmyRecess succeeded she stays where EndTime placed her and the base walk home is
    /// skipped. Instead the player controller's end-day flag is set.
    /// </summary>
    public override void WalkHomeEndDay(float duration)
    {
        if (QuestLog.GetQuestState("EmmyRecess") == QuestState.Success)
        {
            GetPlayerController().SetEndDay(true);
            return;
        }
        base.WalkHomeEndDay(duration);
    }

    #region FinalArc
    /// <summary>
    /// Switches both her portrait and Cindy's to index 8 and spawns the wall, then queues Cindy's
    /// "GrowBack" with a 1.5 delay.
    /// </summary>
    void GrowWall()
    {
        SetPortraitIndex(8);
        GameObject.Find("SpikyPlantWall").GetComponentInChildren<BasicAnimatorBehavior>().SetAnimatorTrigger("Spawn");
        GetNPC("Cindy").SetPortraitIndex(8);
        GetNPC("Cindy").DelayStartInteract(1.5f, "GrowBack");
    }

    void GrowPlants()
    {
        StartCoroutine(GrowPlantsCoroutine());
    }

    /// <summary>
    /// The shaker is found before the first yield. Timeline: green monster spawns after one frame,
    /// orange at 1 s, Cindy turns away at 1.25 s and back at 2.25 s, then "WhatsWrong" fires.
    /// </summary>
    IEnumerator GrowPlantsCoroutine()
    {
        environmentDataController.AddWait();
        ProCamera2DShake shaker = FindObjectOfType<ProCamera2DShake>();
        yield return null;
        greenMonster.Spawn();
        SFXManager.instance.PlayEnvironmentSFX("Bang");
        SFXManager.instance.PlayEnvironmentSFX("PlantMonsterGrowl", 4);
        shaker.Shake(2);
        yield return new WaitForSeconds(1f);
        orangeMonster.Spawn();
        SFXManager.instance.PlayEnvironmentSFX("Bang");
        SFXManager.instance.PlayEnvironmentSFX("PlantMonsterGrowl", 3);
        shaker.Shake(2);
        yield return new WaitForSeconds(0.25f);
        GetNPC("Cindy").SetDirection(false);
        yield return new WaitForSeconds(1f);
        GetNPC("Cindy").SetDirection(true);
        GetNPC("Cindy").SetPortraitIndex(6);
        FireDialogue("WhatsWrong");
        environmentDataController.RemoveWait();
    }

    void FirstAttack()
    {
        StartCoroutine(FirstAttackCoroutine());
    }

    /// <summary>
    /// Whips at 0, 0.75, 1.5 and 2.25 s, then "FirstAttack" fires at 3.25 s.
    /// </summary>
    IEnumerator FirstAttackCoroutine()
    {
        environmentDataController.AddWait();
        greenMonster.SetAnimatorTrigger("Whip");
        yield return new WaitForSeconds(0.75f);
        orangeMonster.SetAnimatorTrigger("Whip");
        yield return new WaitForSeconds(0.75f);
        greenMonster.SetAnimatorTrigger("Whip");
        yield return new WaitForSeconds(0.75f);
        orangeMonster.SetAnimatorTrigger("Whip");
        yield return new WaitForSeconds(1f);
        FireDialogue("FirstAttack");
        environmentDataController.RemoveWait();
    }

    void SecondAttack()
    {
        StartCoroutine(SecondAttackCoroutine());
    }

    /// <summary>
    /// Whips at 0 and 0.5 s, then "SecondAttack" fires at 1.5 s.
    /// </summary>
    IEnumerator SecondAttackCoroutine()
    {
        environmentDataController.AddWait();
        greenMonster.SetAnimatorTrigger("Whip");
        yield return new WaitForSeconds(0.5f);
        orangeMonster.SetAnimatorTrigger("Whip");
        yield return new WaitForSeconds(1f);
        FireDialogue("SecondAttack");
        environmentDataController.RemoveWait();
    }

    void ThirdAttack()
    {
        environmentDataController.AddWait();
        greenMonster.SetAnimatorTrigger("Throw");
        SFXManager.instance.PlayEnvironmentSFX("PlantMonsterGrowl2");
        // Wait for dialogue to call next function
    }

    void FourthAttack()
    {
        environmentDataController.AddWait();
        orangeMonster.SetAnimatorTrigger("Throw");
        SFXManager.instance.PlayEnvironmentSFX("PlantMonsterGrowl2");
        // Wait for dialogue to call next function
    }

    /// <summary>
    /// Holds no wait. The portrait changes after 3.5 s, which is before the 4 passed to
    /// DelayStartInteract for "ThankYou".
    /// </summary>
    void FinalAttack()
    {
        orangeMonster.SetAnimatorTrigger("Rip");
        greenMonster.SetAnimatorTrigger("Rip");
        SFXManager.instance.PlayEnvironmentSFX("PlantMonsterGrowl");
        GetNPC("Emmy").DelayStartInteract(4, "ThankYou");
        StartCoroutine(DelaySetPortrait());
    }

    IEnumerator DelaySetPortrait()
    {
        yield return new WaitForSeconds(3.5f);
        SetPortraitIndex(10);
    }

    void FinishTheJob()
    {
        StartCoroutine(StaggerPlantEating());
    }

    /// <summary>
    /// Orange eats at 0 s and green at 1 s, then "ItsDone" fires at 3 s.
    /// </summary>
    IEnumerator StaggerPlantEating()
    {
        environmentDataController.AddWait();
        orangeMonster.SetAnimatorTrigger("Eat");
        yield return new WaitForSeconds(1f);
        greenMonster.SetAnimatorTrigger("Eat");
        yield return new WaitForSeconds(2f);
        FireDialogue("ItsDone");
        environmentDataController.RemoveWait();
    }

    void PlantsLeave()
    {
        StartCoroutine(DespawnPlants());
    }

    /// <summary>
    /// Timeline: green despawns at 0 s, orange at 1 s, the wall at 2 s, a shake at 3 s, the flower
    /// spawns at 3.25 s, and "WouldYouLook" fires at 4.75 s.
    /// </summary>
    IEnumerator DespawnPlants()
    {
        BasicAnimatorBehavior spikyPlantAnimator = GameObject.Find("SpikyPlantWall").GetComponentInChildren<BasicAnimatorBehavior>();
        environmentDataController.AddWait();
        greenMonster.SetAnimatorTrigger("Despawn");
        yield return new WaitForSeconds(1f);
        orangeMonster.SetAnimatorTrigger("Despawn");
        yield return new WaitForSeconds(1f);
        spikyPlantAnimator.SetAnimatorTrigger("Despawn");
        yield return new WaitForSeconds(1f);
        FindObjectOfType<ProCamera2DShake>().Shake(2);
        yield return new WaitForSeconds(0.25f);
        spikyPlantAnimator.SetAnimatorTrigger("SpawnFlower");
        yield return new WaitForSeconds(1.5f);
        FireDialogue("WouldYouLook");
        environmentDataController.RemoveWait();
    }

    /// <summary>
    /// Nested callbacks: straight walk, then pickup, then wall despawn, then a walk to the player's
    /// position as read at that moment. The wait is released only after "StillHere" fires.
    /// </summary>
    void GrabWhiteFlower()
    {
        environmentDataController.AddWait();
        WalkStraightLine(new Vector2(1.806f, 0.145f), 0f, () => {
            SetPickupItem(GameObject.Find("WhiteFlowerInGarden").transform, Vector2.zero, Vector3.zero, () =>
            {
                GameObject.Find("SpikyPlantWall").GetComponentInChildren<BasicAnimatorBehavior>().SetAnimatorTrigger("Despawn");
                WalkToPoint(GetPlayerController().transform.position, 0f, true, () => {
                    FireDialogue("StillHere");
                    environmentDataController.RemoveWait();
                }, true);
            });
            SetAnimatorTrigger("Punch");
        });
    }

    /// <summary>
    /// After the straight walk, the end-day panel unlocks "WhiteFlower" and the player is sent home
    /// over 3 seconds before the wait is released.
    /// </summary>
    void WalkOff()
    {
        environmentDataController.AddWait();
        WalkStraightLine(new Vector2(-0.819f, -1.75f), 2, () => {
            UnityEngine.Object.FindAnyObjectByType<EndDayPanel>().SetUnlockedItem("WhiteFlower");
            GetPlayerController().WalkHomeEndDay(3f);
            environmentDataController.RemoveWait();
        });
    }
    #endregion
}
