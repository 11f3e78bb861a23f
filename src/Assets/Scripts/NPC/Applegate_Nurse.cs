/*
 * Applegate's scenes in the nurse's office and classroom. He swaps his arm sprite between needle,
 * rummage, white-blanket and red-blanket versions, and some swaps come with animator triggers. He
 * also walks between fixed points and rooms, and the completion callbacks pass the scene on to the
 * Nurse, Austin or a delayed interaction of his own. Where a walk should hold the scene, AddWait
 * is paired with RemoveWait in the walk's callback.
 */
using UnityEngine;


public class Applegate_Nurse : NPCBehavior
{
    [SerializeField] private SpriteRenderer armSprite;
    [SerializeField] private Sprite needleArm;
    [SerializeField] private Sprite rummageArm;
    [SerializeField] private Sprite blanketArm;
    [SerializeField] private Sprite redBlanketArm;

    private void WalkToStethoscope()
    {
        environmentDataController.AddWait();
        WalkToPoint(new Vector3(-1.1f, -0.165f), 0f, false, delegate
        {
            environmentDataController.RemoveWait();
        });
    }

    public override void UpdateHeadSprite()
    {

    }

    private void LeaveForPlay()
    {
        // When he reaches the Office access point he is moved to (0, 100). The Nurse is then given
        // a delayed "KickOutApplegatePlay" interaction and the camera, and the Applegate_Wolf NPC
        // is placed at a fixed point.
        WalkToAccessPoint(Room.Office, 0f, true, delegate
        {
            SetPosition(new Vector3(0, 100));
            NPCManager.Instance.GetNPC("Nurse").DelayStartInteract(0.5f, "KickOutApplegatePlay");
            NPCManager.Instance.SetCameraToNPC("Nurse");
            NPCManager.Instance.GetNPC("Applegate_Wolf").SetPosition(new Vector2(0.737f, -0.01f));
            NPCManager.Instance.GetNPC("Nurse").SetLockDirection(false);
        });
    }

    private void ChangeToRummage()
    {
        armSprite.sprite = rummageArm;
        SetAnimatorTrigger("Rummage");
    }

    private void ChangeToWhiteBlanket()
    {
        armSprite.sprite = blanketArm;
        SetAnimatorTrigger("Wipe");
    }

    private void ChangeToRedBlanket()
    {
        armSprite.sprite = redBlanketArm;
        // This swap also sets the player's portrait index back to 0.
        NPCManager.Instance.GetPlayerController().SetPortraitIndex(0);
    }

    public void ChangeToNeedle()
    {
        armSprite.sprite = needleArm;
    }

    private void EnterDrugs()
    {
        EnterRoomFromAccessPoint(Room.Classroom, Room.Hallway);
        // The walk has no callback. The facing is set and locked right after the walk starts, not
        // when it ends.
        WalkStraightLine(new Vector2(-0.653f, -0.881f), 0f, null);
        SetDirection(false);
        SetLockDirection(true);
    }

    private void ReturnToNurse()
    {
        environmentDataController.AddWait();
        SetLockDirection(false);
        WalkToAccessPoint(Room.Hallway, 0f, true, delegate
        {
            // In the callback he is placed at his start position in the NurseOffice, and Austin
            // continues with "SoWereGood" after a 0.5 delay.
            ChangeRoom(Room.NurseOffice, startPos);
            SetDirection(true);
            GetNPC("Austin").DelayStartInteract(0.5f, "SoWereGood");
            environmentDataController.RemoveWait();
        });
    }


    private void OhShoot()
    {
        SFXManager.instance.PlayEnvironmentSFX("Bell");
        DelayStartInteract(1f, "Shoot");
    }

    private void WalkBackWithBandaids()
    {
        environmentDataController.AddWait();
        SetLockDirection(false);
        // The needle arm is set before the walk, so he carries it on the way to (2, -0.568).
        ChangeToNeedle();
        WalkToPoint(new Vector3(2f, -0.568f), 0f, false, delegate
        {
            DelayStartInteract(0.5f, "See");
            environmentDataController.RemoveWait();
        });
    }
}
