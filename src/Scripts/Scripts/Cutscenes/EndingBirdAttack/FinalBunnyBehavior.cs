/*
 * Drives a bunny through the ending scenes. On enable it places itself according to its room and
 * the current time period. Its beat methods walk it along fixed points and chain sound, animator
 * triggers and NPC dialogue in the walk completion callbacks. Most beats raise
 * environmentDataController.AddWait before they start and call RemoveWait only in the last
 * callback, so the wait spans the whole beat. BringOut2 and DelayBringOut split one
 * AddWait/RemoveWait pair between them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class FinalBunnyBehavior : WalkingCreature
{
    /// <summary>
    /// Sets the animator's IsCured flag and the facing at reset. In the Lab, the facing is then
    /// overwritten by the scale set below.
    /// </summary>
    [SerializeField] private bool isCured;
    [SerializeField] private SpriteRenderer cureFlare;
    [SerializeField] private InteractableObjectBehavior myInteractable;

    protected override void OnEnable()
    {
        base.OnEnable();
        ResetCreature();
    }

    public void SetCureFlare(bool visible)
    {
        if (cureFlare != null)
        {
            cureFlare.enabled = visible;
        }
    }

    protected override void ResetCreature()
    {
        base.ResetCreature();
        SetAnimatorBool("IsCured", isCured);
        // isCured true means face right. For the Lab case, scale x is forced to -1 a few lines
        // later, which equals SetDirection(true) whatever isCured holds.
        SetDirection(isCured);
        
        if (myRoom == Room.Lab)
        {
            transform.localScale = new Vector3(-1f, 1f, 1f);
            SetPosition(new Vector3(-1.902f, -0.213f));
        }
        else if (myRoom == Room.Lab2 && environmentDataController.GetCurrentTime() == TimePeriod.RecessTime)
        {
            SetPosition(new Vector3(-2.7f, -0.75f));
            SetDirection(true);
            SetCureFlare(true);
            myInteractable.SetInteractableObject(false);
        }
    }

    /// <summary>
    /// true sets scale x to -1, false sets it to 1. The sprite is mirrored rather than rotated.
    /// </summary>
    public override void SetDirection(bool faceRight)
    {
        transform.localScale = new Vector3(faceRight ? -1 : 1, 1, 1);
    }

    void BringOut1()
    {
        transform.position = new Vector3(2.113f, -0.129f);
        WalkStraightLine(new Vector2(1.542f, -0.296f), 1.5f, function: () => {
            SetDirection(true);
        });
    }

    void BringOut2()
    {
        environmentDataController.AddWait();
        // Parks the bunny far above the room for the one-second delay before it walks back in from
        // (2.113, -0.129).
        transform.position = new Vector3(0, 20);
        StartCoroutine(DelayBringOut());
    }

    IEnumerator DelayBringOut()
    {
        yield return new WaitForSeconds(1f);
        transform.position = new Vector3(2.113f, -0.129f);
        WalkStraightLine(new Vector2(1.694f, -0.205f), 1.5f, function: () => {
            SetDirection(true);
            NPCManager.Instance.GetNPC("Nugget").DelayStartInteract(0.5f, "CureBunnies");
            // Releases the wait taken in BringOut2, after Nugget's CureBunnies interaction has
            // been scheduled.
            environmentDataController.RemoveWait();
        });
    }

    public void GetCured()
    {
        SetAnimatorBool("IsCured", true);
        SetAnimatorTrigger("GetCured");
        // Unlike SetCureFlare, this assumes cureFlare is assigned.
        cureFlare.enabled = true;
        SFXManager.instance.PlayEnvironmentSFX("RabbitDeath");
    }

    void GetInFront()
    {
        SetWalkDelay(1.5f);
        WalkStraightLine(new Vector2(-0.846f, -0.633f), 0.5f);
    }

    void AttackBeep()
    {
        // Marks the player dead before the lunge. The BeepBoopLab2 shot follows when the 0.5 s
        // walk ends.
        environmentDataController.SetPlayerState(PlayerState.Dead, false);
        SFXManager.instance.PlayEnvironmentSFX("RabbitDeath");
        WalkStraightLine(new Vector2(-0.266f, -0.36f), 0.5f, function: () =>
        {
            GameObject.Find("BeepBoopLab2").GetComponent<BeepBoopBehavior>().ShootPlayer("BeepboopFinalBunny");
        });
    }

    IEnumerator AttackWire()
    {
        environmentDataController.AddWait();
        WalkStraightLine(new Vector2(0.074f, -0.24f), 1f, function: () => {
           
        });
        // This 1 s wait matches the 1 s walk, so the chewing starts on arrival.
        yield return new WaitForSeconds(1f);
        SFXManager.instance.PlayEnvironmentSFX("RabbitChew");
        SetAnimatorTrigger("BiteWire");
        // The 1 s StopLatch delay lines up with the 1 s wait that follows, so the latch ends as
        // the wire is cut.
        DelayAnimatorTrigger("StopLatch", 1f);
        yield return new WaitForSeconds(1f);

        // Cutting the wire shows wire sprite 0 and powers down the Lab2 missile launcher. Both
        // objects must exist under these names.
        GameObject.Find("Lab2Wire").GetComponent<SpriteSwapper>().SetSprite(0);
        GameObject.Find("MissileLauncherLab2").GetComponent<MissileLauncherBehavior>().PowerDown();
        NPCManager.Instance.GetNPC("Regis").DelayStartInteract(0.5f, "UhOh");
        environmentDataController.RemoveWait();
        yield return new WaitForSeconds(0.5f);
        // Interaction is restored 0.5 s after the wait is released, and the bunny then walks off
        // over 2 s.
        myInteractable.SetInteractableObject(true);
        WalkStraightLine(new Vector2(1.876f, -0.176f), 2f);

    }

    void EnterChamber()
    {
        WalkStraightLine(new Vector2(2.1f, -0.068f), 1.5f, function: () =>
        {
            // A sorting order of -3 draws the bunny behind the chamber once it has arrived.
            SetSortingOrder(-3);
        });
    }

    void WalkToCannon()
    {
        environmentDataController.AddWait();
        WalkStraightLine(new Vector2(0.226f, -0.56f), 0f, function: () => {
            GetNPC("Regis").DelayStartInteract(0.5f, "StupidBunny");
            environmentDataController.RemoveWait();
        });
    }

    void LeapAtRegis()
    {
        // The leap is three chained legs of 0.5 s, 0.5 s and 0.25 s, 1.25 s in total. The wait is
        // held until Regis's NowForYou line has been scheduled at the end of the chain.
        SetAnimatorTrigger("Bite");
        SetShadow(false);
        SFXManager.instance.PlayEnvironmentSFX("RabbitDeath");
        environmentDataController.AddWait();
        WalkStraightLine(new Vector2(0.388f, -0.398f), 0.5f, function: () => {
            SFXManager.instance.PlayEnvironmentSFX("BasicHit");
            WalkStraightLine(new Vector2(-1.162f, 0.215f), 0.5f, function: () => {
                // Shows the crack sprite at the moment the bunny reaches the wall point (-1.162,
                // 0.215).
                GameObject.Find("BunnyCrackLab2").GetComponent<SpriteRenderer>().enabled = true;
                SFXManager.instance.PlayEnvironmentSFX("ConcreteThud");
                WalkStraightLine(new Vector2(-1.162f, -0.055f), 0.25f, function: () => {
                    SFXManager.instance.PlayEnvironmentSFX("BasicHit");
                    NPCManager.Instance.GetNPC("Regis").DelayStartInteract(0.5f, "NowForYou");
                    environmentDataController.RemoveWait();
                });
            });
        });
    }


}
