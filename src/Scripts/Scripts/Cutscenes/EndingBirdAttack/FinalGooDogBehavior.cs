/*
 * Drives the dog, with a bird riding on it, through the ending. A reset always marks it cured. In
 * the Lab it starts hidden from shadow and masked at (-0.021, 0.468), and FallIntoLab drops it
 * straight down to y 0. In Lab2 during RecessTime it is posed cured, mouth closed and not
 * interactable. The remaining beats move it along fixed points and hand off to the bird through
 * CreatureManager and the bird GameObject.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class FinalGooDogBehavior : WalkingCreature
{
    [SerializeField] private GameObject bird;
    [SerializeField] private GooDogAnimationEvents animEvents;
    [SerializeField] private SpriteRenderer cureFlare;
    [SerializeField] private SpriteRenderer birdCureFlare;
    [SerializeField] private InteractableObjectBehavior myInteractable;

    protected override void OnEnable()
    {
        base.OnEnable();
        ResetCreature();
    }

    /// <summary>
    /// Toggles the dog's flare and the bird's flare together. Each is skipped when unassigned.
    /// </summary>
    public void SetCureFlare(bool visible)
    {
        if (cureFlare != null)
        {
            cureFlare.enabled = visible;
        }

        if (birdCureFlare != null)
        {
            birdCureFlare.enabled = visible;
        }
    }

    protected override void ResetCreature()
    {
        base.ResetCreature();
        SetAnimatorBool("IsCured", true);

        if (myRoom == Room.Lab)
        {
            // Turns on mask interaction and hides the shadow for the Lab start position.
            // FallIntoLab turns the shadow back on when the dog lands.
            SetMaskInteraction(true);
            SetDirection(true);
            SetShadow(false);

            SetPosition(new Vector3(-0.021f, 0.468f));
        }
        else if (myRoom == Room.Lab2 && environmentDataController.GetCurrentTime() == TimePeriod.RecessTime)
        {
            SetPosition(new Vector3(-3f, -0.5f));
            SetDirection(true);
            SetCureFlare(true);
            SetAnimatorTrigger("MouthClosed");
            myInteractable.SetInteractableObject(false);
        }
    }

    public void FallIntoLab()
    {
        environmentDataController.AddWait();
        WalkStraightLine(new Vector2(-0.021f, 0), 0.25f, function: () => {
            SFXManager.instance.PlayEnvironmentSFX("Thud");
            SetAnimatorTrigger("FallDown");
            DelayAnimatorTrigger("GetUp", 1.5f);
            SetShadow(true);
            // StartCoroutine runs DelayWalkToLabPoint up to its first yield right away, so its
            // AddWait comes before this RemoveWait and the wait count does not drop in between.
            StartCoroutine(DelayWalkToLabPoint());
            environmentDataController.RemoveWait();
        });
    }

    IEnumerator DelayWalkToLabPoint()
    {
        environmentDataController.AddWait();
        // The 2 s pause covers the GetUp trigger, which fires 1.5 s after FallDown.
        yield return new WaitForSeconds(2f);
        WalkStraightLine(new Vector2(0.75f, -0.3f), 0f, function: () => {
            environmentDataController.RemoveWait();
        });
    }

    IEnumerator DelayBirdFlyOff()
    {
        yield return new WaitForSeconds(0.5f);
        // Hides the riding bird 0.5 s after the coroutine starts, then the dog moves in front.
        bird.SetActive(false);
        GetInFront();
    }

    void GetInFront()
    {
        SetWalkDelay(0.5f);
        WalkStraightLine(new Vector2(-0.85f, -0.36f), 0.5f);
    }

    void AttackBeep()
    {
        environmentDataController.SetPlayerState(PlayerState.Dead, false);
        SFXManager.instance.PlayEnvironmentSFX("DogBark");
        WalkStraightLine(new Vector2(-0.266f, -0.36f), 0.5f, function: () =>
        {
            GameObject.Find("BeepBoopLab2").GetComponent<BeepBoopBehavior>().ShootPlayer("BeepboopFinalBooboo");
        });
    }

    IEnumerator CatchBall()
    {
        WalkStraightLine(new Vector2(-0.387f, -0.47f), 0.5f);
        yield return new WaitForSeconds(1f);
        SetShadow(false);
        // Points the animation events at "Cannon" before the jump triggers fire. The shadow is
        // hidden for the jump.
        animEvents.SetTarget("Cannon");
        SetAnimatorTrigger("MouthOpen");
        SetAnimatorTrigger("JumpAustin");
    }

    void WalkToChamber()
    {
        // On arrival the dog faces left, starts the bird's ReturnToBooboo and becomes interactable
        // again.
        WalkToPoint(new Vector3(2.25f, -0.2f), 0, false, function: () => {
            SetDirection(false);
            // FindAnyObjectByType takes whichever CreatureManager it finds in the scene.
            // ReturnToBooboo then looks up its own CreatureManager through its parents.
            FindAnyObjectByType<CreatureManager>().bird.ReturnToBooboo();
            myInteractable.SetInteractableObject(true);
        }, false);
    }

    void EnterChamber()
    {
        WalkStraightLine(new Vector2(2.1f, 0.083f), 1.5f, function: () =>
        {
            // Drawn behind the chamber at sorting order -3, with the riding bird shown again.
            SetSortingOrder(-3);
            bird.SetActive(true);
        });
    }
}
