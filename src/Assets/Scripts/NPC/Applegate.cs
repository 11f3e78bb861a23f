/*
 * Applegate's part of the schoolyard period, driven by scheduled events. When the time becomes
 * schoolyard time, three events are registered at indices 2, 3 and 4, and the public handlers run
 * the phone call in order: the ring, the walk to the phone, the end of the call and the walk back.
 * The call toggles three scene colliders found by name: during the call the desk trigger and
 * office block are off and the phone block is on, and both ways of ending the call set them back.
 * The "Inactive" handlers jump straight to an end state with SetPosition, while the others animate
 * it with walks and delayed interactions. The rest handles the end-of-schoolyard bell and the
 * meteor hit.
 */
using PixelCrushers.DialogueSystem;
using UnityEngine;
using DG.Tweening;

public class Applegate : NPCBehavior
{
    [SerializeField] private AppleEvent phoneRing;
    [SerializeField] private AppleEvent endPhoneCall;
    [SerializeField] private AppleEvent endSY;

    [SerializeField] private Sprite headSplit;
    [SerializeField] private ParticleSystem headStream;
    [SerializeField] private ParticleSystem bloodexplosion;

    public override void OnTimePeriodUpdated()
    {
        base.OnTimePeriodUpdated();

        // The base update runs first. Events are registered only for the schoolyard period, so
        // other periods add nothing here.
        if (environmentDataController.GetCurrentTime() == TimePeriod.SchoolyardTime)
        {
            // The indices decide the order: the ring at 2, the end of the call at 3 and the end of
            // the schoolyard at 4.
            environmentDataController.AddAppleEvent(2, phoneRing);
            environmentDataController.AddAppleEvent(3, endPhoneCall);
            environmentDataController.AddAppleEvent(4, endSY);
        }
    }

    public void StartPhoneRing()
    {
        SFXManager.instance.PlayEnvironmentSFX("PhoneRing");
        // The sound plays at once, and the "PhoneStartRinging" interaction starts after a 1.5
        // delay.
        DelayStartInteract(1.5f, "PhoneStartRinging");
        SetCameraToSelf();
    }

    private void WalkToPhone()
    {
        // AddWait here is matched by RemoveWait in the walk's completion callback, so the wait
        // lasts for the whole walk.
        environmentDataController.AddWait();
        WalkStraightLine(new Vector3(1.651f, -0.2f, 0f), 0.0f, delegate
        {
            SetDirection(true);
            // The facing is set and then locked so he keeps facing the phone until
            // WalkBackFromPhone, KickPlayerFromDesk, LeaveOffice or EndPhoneCallInactive unlocks
            // it.
            SetLockDirection(true);
            DelayStartInteract(0.5f, "StartPhone");
            environmentDataController.RemoveWait();
        });
    }

    public void PhoneRingInactive()
    {
        // The apple index is checked when the Office start event runs, not when it is registered,
        // so the ring happens only if index 3 is current at that moment.
        environmentDataController.AddStartEvent(delegate
        {
            if (environmentDataController.GetCurrentApple() == 3)
            {
                StartPhoneRing();
            }
        }, Room.Office);
    }

    public void PhoneRingGeneral()
    {
        GameObject.Find("ApplegateDeskTrigger").GetComponent<BoxCollider2D>().enabled = false;
        GameObject.Find("PhoneBlock").GetComponent<BoxCollider2D>().enabled = true;
        GameObject.Find("OfficeBlock").GetComponent<BoxCollider2D>().enabled = false;
    }

    public void EndPhoneCall()
    {
        // The camera and the "FinishPhone" dialogue happen only when he is in the Office. The
        // phone block is turned off in every room.
        if (myRoom == Room.Office)
        {
            SetCameraToSelf();
            DelayStartInteract(0.5f, "FinishPhone");
        }
        GameObject.Find("PhoneBlock").GetComponent<BoxCollider2D>().enabled = false;
    }

    public void EndPhoneCallInactive()
    {
        // Puts the end-of-call state in place without walking: he goes back to startPos, the
        // facing is unlocked, the status is reset and the colliders are set as they were before
        // the call.
        SetPosition(startPos);
        SetLockDirection(false);
        SetDirection(false);
        UpdateNPCStatus("None");
        GameObject.Find("ApplegateDeskTrigger").GetComponent<BoxCollider2D>().enabled = true;
        GameObject.Find("OfficeBlock").GetComponent<BoxCollider2D>().enabled = true;
        GameObject.Find("PhoneBlock").GetComponent<BoxCollider2D>().enabled = false;
    }

    public void WalkBackFromPhone()
    {
        // The facing lock set in WalkToPhone is released before the walk, and the wait is held
        // until he reaches startPos.
        SetLockDirection(false);
        environmentDataController.AddWait();
        WalkStraightLine(startPos, 0f, delegate
        {
            UpdateNPCStatus("None");
            GameObject.Find("ApplegateDeskTrigger").GetComponent<BoxCollider2D>().enabled = true;
            GameObject.Find("OfficeBlock").GetComponent<BoxCollider2D>().enabled = true;
            GameObject.Find("PhoneBlock").GetComponent<BoxCollider2D>().enabled = false;
            environmentDataController.RemoveWait();
        });
    }

    private void KickPlayerFromDesk()
    {
        SetLockDirection(false);
        // The player is walked off the desk spot first. WalkBackFromPhone runs only in the
        // player's completion callback, so Applegate moves only after the player has finished.
        NPCManager.Instance.GetPlayerController().WalkToPoint(new Vector2(0.705f, -0.916f), 0f, delegate
        {
            WalkBackFromPhone();
        });
    }

    private void LeaveOffice()
    {
        SetLockDirection(false);
        environmentDataController.AddWait();
        // He walks to the Hallway access point, but the callback puts him straight onto the
        // Playground at a fixed spot and sets the status OnPlayground.
        WalkToAccessPoint(Room.Hallway, 0f, false, delegate
        {
            ChangeRoom(Room.Playground, new Vector2(-1.286f, -0.693f));
            environmentDataController.RemoveWait();
            UpdateNPCStatus("OnPlayground");
        });
    }

    private void HangUpRedial()
    {
        SFXManager.instance.PlayEnvironmentSFX("PhoneHangUp");
        // The hang-up plays now, the dial after a delay of 1 and Huxley's interaction after 2.0,
        // so the three happen one after another.
        SFXManager.instance.DelayEnvironmentSFX("PhoneDial", 1);
        GetNPC("Huxley").DelayStartInteract(2.0f);
    }

    public void EndSYOffice()
    {
        SFXManager.instance.PlayEnvironmentSFX("Bell");
        // Outside the Office he is first brought in through the Hallway access point and uses the
        // "GoToClassBuzz" entry. Inside the Office he uses "GoToClass".
        if (myRoom != Room.Office)
        {
            EnterRoomFromAccessPoint(Room.Office, Room.Hallway);
            DelayStartInteract(0.5f, "GoToClassBuzz");
        }
        else
        {
            DelayStartInteract(0.5f, "GoToClass");
        }
    }

    private void StepAround()
    {
        environmentDataController.AddWait();
        WalkStraightLine(new Vector3(-0.629f, 0.039f), 1f, delegate
        {
            SetDirection(false);
            environmentDataController.RemoveWait();
        });
    }

    private void ApproachNugget()
    {
        environmentDataController.AddWait();
        WalkStraightLine(new Vector3(-0.539f, -0.64f), 0.0f, delegate
        {
            environmentDataController.RemoveWait();
        });
    }

    public void GetMeteored()
    {
        // Only the head sprite is null-checked. The two particle systems and the sorting-group
        // override run in every case.
        if (headSprite) headSprite.sprite = headSplit;
        headStream.Play();
        bloodexplosion.Play();
        OverrideSortingGroup(3);
    }

    /// <summary>
    /// Left empty so that the base head-sprite update does nothing for this NPC, and a sprite set
    /// directly, such as headSplit, stays in place.
    /// </summary>
    public override void UpdateHeadSprite()
    {

    }
}
