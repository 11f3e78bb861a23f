/*
 * Places one NPC for each time period and runs the scene actions tied to him. Each period update
 * runs the base handler and locks his facing. It then checks quest states and a dialogue Lua
 * variable to move him, hide him behind other sprites with colliders off, or queue the drop event.
 * The other methods are single actions: they move other NPCs looked up by name, fail a quest,
 * start delayed dialogue, or swap his head sprite. The only state they share is the two head
 * sprites and the drop event.
 */
using UnityEngine;
using DG.Tweening;
using PixelCrushers.DialogueSystem;
using UnityEngine.Events;

public class Scipio : NPCBehavior
{
    [SerializeField] Sprite defaultHeadSprite;
    /// <summary>
    /// Shown when the portrait index is 2, which PassOutAgain sets.
    /// </summary>
    [SerializeField] Sprite sleepyHeadSprite;

    // Events
    [SerializeField] AppleEvent dropNugget;

    public override void OnTimePeriodUpdated()
    {
        base.OnTimePeriodUpdated();
        SetLockDirection(true);
        // Periods without a case only get the direction lock above.
        switch (environmentDataController.GetCurrentTime())
        {
            case TimePeriod.MorningTime:
                if (QuestLog.GetQuestState("NuggetSchoolyard") == QuestState.Success)
                {
                    SetPosition(new Vector2(2.32f, -0.046f));
                    UpdateNPCStatus("StayBack");
                    // Queues the drop event under index 3. RemoveDrop takes it out again by the
                    // name "DropNugget" with the same index.
                    environmentDataController.AddAppleEvent(3, dropNugget);
                }
                break;
            case TimePeriod.LunchTime:
                if (QuestLog.GetQuestState("FinalMorningTime") == QuestState.Success)
                {
                    SetPosition(new Vector2(-0.017f, -0.018f));
                    // Sorting is pushed to -1 and colliders are turned off, the same placement
                    // MoveBehindBoxes applies at recess.
                    OverrideSortingGroup(-1);
                    SetColliders(false);
                    UpdateNPCStatus("BehindBoxes");
                }
                break;
            case TimePeriod.RecessTime:
                if (DialogueLua.GetVariable("NPC.NuggetBrokeLegs").asBool)
                {
                    MoveBehindBoxes();
                }
                break;
            default:
                break;
        }
    }

    void RemoveDrop()
    {
        environmentDataController.RemoveAppleEvent("DropNugget", 3);
    }

    public void StartDropNugget()
    {
        SetCameraToSelf();
        // The camera always moves to him, but the "Enough" dialogue only starts while entry 1 of
        // NuggetMorningTime has not succeeded.
        if (QuestLog.GetQuestEntryState("NuggetMorningTime", 1) != QuestState.Success)
        {
            DelayStartInteract(0.5f, "Enough");
        }
    }

    public void DropNuggetHallwayOrSY()
    {
        GetNPC("Nugget").SetPosition(new Vector2(0, 20f));
        GetNPC("Lily").SetLockDirection(false);
        // Lily's entry depends on the current room. In the hallway she comes in through the
        // EmptyClassroom access point; anywhere else she is placed straight into the Schoolyard at
        // a fixed spot.
        if (environmentDataController.GetCurrentRoom().GetRoom() == Room.Hallway)
        {
            GetNPC("Lily").EnterRoomFromAccessPoint(Room.Hallway, Room.EmptyClassroom);
        }
        else
        {
            GetNPC("Lily").ChangeRoom(Room.Schoolyard, new Vector2(1.8f, 0.32f));
        }
        GetNPC("Lily").SetCameraToSelf();
        GetNPC("Lily").FacePlayer();
        GetNPC("Lily").DelayStartInteract(0.5f, "HeyKid");
        UpdateNPCStatus("CloseOne");
    }

    public void DropNuggetInactive()
    {
        // Both Nugget and Lily are parked at (0, 20), so no one is left to start the witness
        // dialogue of the other branch.
        GetNPC("Nugget").SetPosition(new Vector2(0, 20f));
        GetNPC("Lily").SetPosition(new Vector2(0, 20f));
        UpdateNPCStatus("CloseOneNoWitness");
    }

    public void DropNuggetGeneral()
    {
        GetNPC("Nugget").SetDead();
        QuestLog.SetQuestState("NuggetMorningTime", QuestState.Failure);
    }

    public override void SetPortraitIndex(int portraitIndex)
    {
        // Stores the index on the Dialogue System actor keyed by this GameObject's name. Only
        // indices 0 and 2 change the head sprite; any other index keeps the current one.
        DialogueLua.SetActorField(transform.name, "PortraitIndex", portraitIndex);
        if (portraitIndex == 0)
        {
            headSprite.sprite = defaultHeadSprite;
        }
        else if (portraitIndex == 2)
        {
            headSprite.sprite = sleepyHeadSprite;
        }
    }

    /// <summary>
    /// Left empty so the base head-sprite update does nothing, which leaves SetPortraitIndex in
    /// control of the head.
    /// </summary>
    public override void UpdateHeadSprite()
    {

    }

    void MoveBehindBoxes()
    {
        UpdateNPCStatus("BehindBoxes");
        SetPosition(new Vector2(-0.017f, -0.018f));
        OverrideSortingGroup(-1);
        SetColliders(false);
    }

    void RollOutFromBoxes()
    {
        SetAnimatorBool("Forward", false);
        // Rolls out to x = 0.42 from the behind-boxes point at x = -0.017. The player is turned,
        // and the interaction starts 1.5 s later.
        WalkStraightLine(new Vector2(0.42f, -0.018f), 1f, null, true, false);
        NPCManager.Instance.GetPlayerController().SetDirection(true);
        DelayStartInteract(1.5f);
    }

    void RollBack()
    {
        SetAnimatorBool("Forward", true);
        // Reverses RollOutFromBoxes with Forward set back to true, returning to the behind-boxes
        // point.
        WalkStraightLine(new Vector2(-0.017f, -0.018f), 1f, null, true, false);
    }

    void PassOutAgain()
    {
        SetPortraitIndex(2);
        GameObject.Find("ScippioZParticles").GetComponent<ParticleSystem>().Play();
    }

    void BackAway()
    {
        // Pushes the player 0.1 units down over 0.25 s.
        GetPlayerController().ForceMove(new Vector2(0, -0.1f), 0.25f, PlayerState.None);
    }

    void DrinkFlask()
    {
        SetAnimatorTrigger("DrinkFlask");
        DelayStartInteract(1.5f, "Nothing");
    }
}
