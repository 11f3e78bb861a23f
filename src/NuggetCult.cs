/*
 * Scripts one NPC's appearances in two time periods and the dialogue-driven steps around them. In
 * BedroomTime it hides its shadow and colliders, turns on masking, plays a floating animation and
 * places itself in the bedroom. In TrueEndTime it moves to the schoolyard, hides the object named
 * Birb, and queues a schoolyard start event that shows the apocalypse object and opens "Mood".
 * AscendFromTheRug undoes the bedroom setup in two walking legs. The private snap and walk-home
 * steps each end by starting the next dialogue entry after a short delay.
 */
using DG.Tweening;
using UnityEngine;

public class NuggetCult : NPCBehavior
{
    [SerializeField] private GameObject apocalypse;

    public override void OnTimePeriodUpdated()
    {
        base.OnTimePeriodUpdated();
        switch (environmentDataController.GetCurrentTime())
        {
            case TimePeriod.BedroomTime:
                SetShadow(false);
                SetColliders(false);
                SetMaskInteraction(true);
                SetAnimatorTrigger("MagicFloat");
                SetOverrideWalkAnim(true);
                ChangeRoom(Room.Bedroom, new Vector2(0.42f, -0.78f));
                break;

            case TimePeriod.TrueEndTime:
                ChangeRoom(Room.Schoolyard, new Vector2(-0.25f, -0.786f));
                GameObject.Find("Birb").GetComponent<SpriteRenderer>().enabled = false;
                // The apocalypse object is activated only when the schoolyard start event runs,
                // and "Mood" opens one second later.
                environmentDataController.AddStartEvent(delegate { apocalypse.SetActive(true); DelayStartInteract(1f, "Mood"); }, Room.Schoolyard);
                break;
        }
    }
    public void AscendFromTheRug()
    {
        DelayStartInteract(6f, "Greetings");
        // The first leg rises to y 0 and clears masking. The second leg comes down to y -0.5 and
        // then restores walking, idle and shadow, reversing the BedroomTime setup. "Greetings" is
        // timed at 6 s, matching the two 3 s legs.
        WalkStraightLine(new Vector3(0.42f, 0f), 3f, delegate {
            SetMaskInteraction(false);
            WalkStraightLine(new Vector3(0.42f, -0.5f), 3f, delegate {
                SetOverrideWalkAnim(false);
                SetAnimatorTrigger("Idle");
                SetShadow(true);
            });
        });
    }
    private void Snap1()
    {
        SetAnimatorTrigger("Snap");
        DelayStartInteract(1.5f, "Begin");
    }
    private void Snap2()
    {
        SetAnimatorTrigger("Snap");
        DelayStartInteract(1.5f, "Satisfied");
    }
    private void PlayerGoHome()
    {
        // The camera returns to this NPC only after the player reaches the point, and "Farewell"
        // starts half a second later.
        GetPlayerController().WalkStraightLine(new Vector2(0.254f, -1.441f), 2f, delegate { 
            SetCameraToSelf();
            DelayStartInteract(.5f, "Farewell");
        });
    }
    private void Farewell()
    {

    }
    private void FinishGame()
    {

    }
}
