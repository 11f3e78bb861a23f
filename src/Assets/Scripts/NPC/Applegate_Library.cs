/*
 * Applegate's Study Hall and recess behaviour in the Library. At recess it picks one setup: a
 * Davey quest success moves him to (0, 20) with status AllowVent, a true StudyHall Lua variable
 * schedules the end of Study Hall and a start-of-Study-Hall dialogue, and otherwise a kick-out
 * dialogue is queued. At any other time only the AllowVent status is set. Private helpers handle
 * the phone props and his move to the Cafeteria, where a start event faces him and starts his
 * interaction.
 */
using PixelCrushers.DialogueSystem;
using UnityEngine;

public class Applegate_Library : NPCBehavior
{
    [SerializeField] private AppleEvent endStudyHall;
    [SerializeField] private SpriteRenderer armSprite;
    [SerializeField] private Sprite emptyArm;
    [SerializeField] private SpriteRenderer phoneSprite;

    public override void OnTimePeriodUpdated()
    {
        base.OnTimePeriodUpdated();

        if (environmentDataController.GetCurrentTime() == TimePeriod.RecessTime)
        {
            // The quest check comes before the StudyHall variable, so a successful
            // DaveyMorningTime wins even when StudyHall is true.
            if (QuestLog.GetQuestState("DaveyMorningTime") == QuestState.Success)
            {
                SetPosition(new Vector2(0, 20));
                UpdateNPCStatus("AllowVent");
            }
            else if (DialogueLua.GetVariable("StudyHall").asBool)
            {
                // The end of Study Hall goes in slot 4, and the opening dialogue is put off until
                // the Library start event fires.
                environmentDataController.AddAppleEvent(4, endStudyHall);
                environmentDataController.AddStartEvent(delegate
                {
                    SetCameraToSelf();
                    DelayStartInteract(0.5f, "StartStudyHall");
                }, Room.Library);
            }
            else
            {
                AddKickOut();
            }
        }
        else
        {
            UpdateNPCStatus("AllowVent");
        }
    }

    private void AddKickOut()
    {
        environmentDataController.AddStartEvent(delegate
        {
            SetCameraToSelf();
            DelayStartInteract(0.5f, "KickOutStudyHall");
        }, Room.Library);
    }

    public void StartEndStudyHall()
    {
        SFXManager.instance.PlayEnvironmentSFX("Bell");
        // The interaction is started with no entry name, after a delay of 1. The status is set to
        // EndStudyHall in the same call.
        DelayStartInteract(1f);
        UpdateNPCStatus("EndStudyHall");
    }

    private void RedialBob()
    {
        SFXManager.instance.PlayEnvironmentSFX("PhoneDial");
        DelayStartInteract(2.0f, "What");
    }

    private void HoldPhone()
    {
        // The arm is switched to the empty-arm sprite while the phone renderer is shown, so the
        // phone appears in place of the arm's earlier sprite.
        armSprite.sprite = emptyArm;
        phoneSprite.enabled = true;
    }

    private void LeaveStudyHall()
    {
        // Reaching the Cafeteria access point moves him into the Cafeteria at a fixed spot, sets
        // the BlockCafeteria1 status and re-queues his Cafeteria start event.
        WalkToAccessPoint(Room.Cafeteria, 0f, true, delegate
        {
            ChangeRoom(Room.Cafeteria, new Vector2(-1.5f, -0.45f));
            UpdateNPCStatus("BlockCafeteria1");
            ReAddCafeteria();
        });
    }

    private void ReAddCafeteria()
    {
        SetDirection(true);
        environmentDataController.AddStartEvent(
            delegate
            {
                // The room is checked again when the event fires, because he may have left the
                // Cafeteria after the event was registered.
                if(GetMyRoom() == Room.Cafeteria)
                {
                    SetDirection(true);
                    SetLockDirection(true);
                    DelayStartInteract(0.5f);
                }
            }, Room.Cafeteria);
    }

    public override void UpdateHeadSprite()
    {

    }
}
