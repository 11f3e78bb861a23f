/*
 * Applegate's lunch period in the Cafeteria. At lunch, earlier quest results choose his state, and
 * only when none of them has succeeded is the end of lunch scheduled. He can leave for the
 * Bathroom, which turns off the two counter blockers and queues a return event. The return has
 * Cafeteria, Hallway and Bathroom versions, and the last two end in ReturnFromBathroomInactive,
 * which sets him back at his Cafeteria start and turns the blockers on again. Portrait index 2
 * also switches the in-world head to a messy sprite.
 */
using UnityEngine;
using PixelCrushers.DialogueSystem;
using DG.Tweening;


public class Applegate_Lunch : NPCBehavior
{
    [SerializeField] private Sprite defaultHeadSprite;
    [SerializeField] private Sprite messHeadSprite;
    [SerializeField] private AppleEvent returnFromBathroom;
    [SerializeField] private AppleEvent EndLunch;

    public override void OnTimePeriodUpdated()
    {
        base.OnTimePeriodUpdated();

        if (environmentDataController.GetCurrentTime() == TimePeriod.LunchTime)
        {
            // The checks run in priority order. A Davey success moves him to (0, 100), a Felix
            // entry 1 success sets Disclosed and a Final success sets WhereIs. Only when all of
            // these fail is EndLunch put in slot 4.
            if (QuestLog.GetQuestState("DaveyMorningTime") == QuestState.Success)
            {
                SetPosition(new Vector2(0, 100));
            }
            else if(QuestLog.GetQuestEntryState("FelixMorningTime", 1) == QuestState.Success)
            {
                SetDirection(true);
                UpdateNPCStatus("Disclosed");
            }
            else if (QuestLog.GetQuestState("FinalMorningTime") == QuestState.Success)
            {
                UpdateNPCStatus("WhereIs");
            }
            else
            {
                environmentDataController.AddAppleEvent(4, EndLunch);
            }
        }
    }

    public override void SetPortraitIndex(int portraitIndex)
    {
        // The index is saved in the Lua actor field under the GameObject's name.
        DialogueLua.SetActorField(transform.name, "PortraitIndex", portraitIndex);

        if (environmentDataController.GetPlayerState() == PlayerState.Dialogue)
        {
            // During dialogue the portraits at portraitIndex and portraitIndex + 1 are both read,
            // so the actor needs one beyond the given index. For example, index 2 reads portraits
            // 2 and 3. The head sprite passed here is the one from before the swap below.
            FindAnyObjectByType<PortraitController>().PortraitOverride(headSprite.sprite, DialogueManager.masterDatabase.GetActor(transform.name).spritePortraits[portraitIndex], DialogueManager.masterDatabase.GetActor(transform.name).spritePortraits[portraitIndex + 1]);
        }

        // Only index 2 gives the messy head. Any other value, including the 0 from
        // ReturnFromBathroomGeneral, gives the default head.
        if(portraitIndex == 2)
        {
            headSprite.sprite = messHeadSprite;
        }
        else
        {
            headSprite.sprite = defaultHeadSprite;
        }
    }

    public void EndLunchTime()
    {
        SFXManager.instance.PlayEnvironmentSFX("Bell");
        SetCameraToSelf();
        DelayStartInteract(1f, "EndingLunch");
    }

    private void WalkToAustin()
    {
        // Austin's facing is unlocked before the walk so that the callback can turn him with
        // SetDirection(false).
        GetNPC("Austin").SetLockDirection(false);
        WalkToPoint(new Vector3(-0.6f, -0.457f), 0f, true, delegate
        {
            GetNPC("Austin").SetDirection(false);
            FireDialogue("YellingAtAustin");
            // Simulation on the burger's Rigidbody2D is turned off when the yelling dialogue
            // starts, so physics stops moving it.
            GameObject.Find("ThrownBurger").GetComponent<Rigidbody2D>().simulated = false;
        });
    }

    private void ApplegateLeaveLunch()
    {
        SetCameraToSelf();
        WalkToAccessPoint(Room.Hallway, 0f, true, delegate
        {
            // He goes from the Hallway access point straight into the Bathroom. The return event
            // is queued as the next apple event, and the counter blockers are turned off while he
            // is away.
            ChangeRoom(Room.Bathroom, new Vector2(-0.251f, -0.217f));
            environmentDataController.AddNextAppleEvent(returnFromBathroom);
            GameObject.Find("CafeteriaCounterBlocker1").GetComponent<BoxCollider2D>().enabled = false;
            GameObject.Find("CafeteriaCounterBlocker2").GetComponent<BoxCollider2D>().enabled = false;
        });
    }

    public void ReturnFromBathroomCafteria()
    {
        EnterRoomFromAccessPoint(Room.Cafeteria, Room.Hallway);
        SetCameraToSelf();
        DelayStartInteract(0.25f, "ReturningFromBathroom");
    }

    private void KickOutAfterReturn()
    {
        environmentDataController.AddWait();
        // The wait is held until he is back at his start point, and the callback turns the counter
        // blockers on again.
        ReturnToStartPoint(0f, false, delegate
        {
            GameObject.Find("CafeteriaCounterBlocker1").GetComponent<BoxCollider2D>().enabled = true;
            GameObject.Find("CafeteriaCounterBlocker2").GetComponent<BoxCollider2D>().enabled = true;
            environmentDataController.RemoveWait();
        });
    }

    public void ReturnFromBathroomHallway()
    {
        EnterRoomFromAccessPoint(Room.Hallway, Room.Bathroom);
        SetCameraToSelf();
        // After he enters the Hallway from the Bathroom, reaching the Cafeteria access point hands
        // over to ReturnFromBathroomInactive, which places him at startPos.
        WalkToAccessPoint(Room.Cafeteria, 0f, true, delegate
        {
            ReturnFromBathroomInactive();
        });
    }

    public void ReturnFromBathroomBathroom()
    {
        WalkToAccessPoint(Room.Hallway, 0f, true, delegate
        {
            ReturnFromBathroomInactive();
        });
        SetCameraToSelf();
    }

    public void ReturnFromBathroomInactive()
    {
        ChangeRoom(Room.Cafeteria, startPos);
        UpdateNPCStatus("None");
        GameObject.Find("CafeteriaCounterBlocker1").GetComponent<BoxCollider2D>().enabled = true;
        GameObject.Find("CafeteriaCounterBlocker2").GetComponent<BoxCollider2D>().enabled = true;
    }

    public void ReturnFromBathroomGeneral()
    {
        SetPortraitIndex(0);
    }

    public override void UpdateHeadSprite()
    {

    }

    private void KickOutFromCounter()
    {
        Vector2 destination = new(-0.286f, -0.065f);
        // The player is pushed to whichever side is nearer. For example, x = 1.2 is above 0.99 and
        // goes to (2.315, -0.065), while x = 0.5 goes to (-0.286, -0.065).
        if (GetPlayerController().transform.position.x > 0.99f)
        {
            destination = new(2.315f, -0.065f);
        }

        GetPlayerController().WalkStraightLine(destination, 0f,
            delegate
            {
                // Applegate walks back only once the player's walk is done. The status reset and
                // the blocker restore wait until he reaches startPos.
                WalkToPoint(startPos, 0f, true, delegate
                {
                    UpdateNPCStatus("None");
                    GameObject.Find("CafeteriaCounterBlocker1").GetComponent<BoxCollider2D>().enabled = true;
                    GameObject.Find("CafeteriaCounterBlocker2").GetComponent<BoxCollider2D>().enabled = true;
                });
            });
    }
}
