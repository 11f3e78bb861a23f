/*
 * Handles the dog's bite, swipe and landing events. The target name given to SetTarget decides
 * what each event does, and the player's death uses the message from SetDeathMessage. So both
 * setters must run before the animation reaches these events. Named scene objects such as Austin's
 * blood emitter and the office door hole are found at call time.
 */
using UnityEngine;
using DG.Tweening;

public class GooDogAnimationEvents : MonoBehaviour
{

    /// <summary>
    /// Starts out null, so Chomp then only plays the bite sound and Swipe does nothing.
    /// </summary>
    private string target;
    private string deathMessage;
    [SerializeField] private SpriteRenderer cannonballMouth;

    public void SetDeathMessage(string dm) {
        deathMessage = dm;
    }

    public void Chomp() {
        SFXManager.instance.PlayEnvironmentSFX("GatorBite");
        if (target == "Player") {
            NPCManager.Instance.GetPlayerController().EatenByDog(deathMessage);
        }
        else if (target == "Austin") {
            NPCManager.Instance.GetNPC("Austin").SetPortraitIndex(8);
            GameObject.Find("AustinBloodStreamChomped").GetComponent<ParticleSystem>().Play();
        }
        else if (target == "Alice") {
            NPCBehavior alice = NPCManager.Instance.GetNPC("Alice");
            alice.SetDirection(true);
            alice.SetAnimatorBool("Crawling", true);
            alice.SetAnimatorBool("OverrideWalk", true);
            alice.SetAnimatorTrigger("CrawlIdle");
        }
    }

    /// <summary>
    /// Any target other than "Cannon" runs Austin's bite, not only Austin.
    /// </summary>
    public void BiteAustinRocks() {
        if (target == "Cannon") {
            cannonballMouth.enabled = true;
            SFXManager.instance.PlayEnvironmentSFX("DogBark");
        }
        else {
            SFXManager.instance.PlayEnvironmentSFX("GatorBite");
            NPCBehavior austin = NPCManager.Instance.GetNPC("Austin");
            austin.SetPortraitIndex(8);
            GameObject.Find("AustinBloodStreamChomped").GetComponent<ParticleSystem>().Play();
            austin.SetOverrideWalkAnim(true);
            austin.SetLockDirection(true);
            // Austin walks to a fixed point in 0.25s, and the hit sound plays when he arrives. The
            // decapitation trigger just below fires right away, without waiting for the walk to
            // finish.
            austin.WalkStraightLine(new Vector2(1.23f, -1.089f), .25f, ()=>{
                SFXManager.instance.PlayEnvironmentSFX("BasicHit");
            },false,false);
            austin.SetAnimatorTrigger("Decapitation");
        }
    }

    /// <summary>
    /// Moves the dog's parent to a fixed landing point for each case. Both cases then show the
    /// parent's "Shadow" child, which must exist under that exact name.
    /// </summary>
    public void RepositionRoot() {
        if (target == "Cannon") {
            transform.parent.position = new Vector3(.41f, -.47f);
            FindAnyObjectByType<Regis>().GetHitBooboo();
        }
        else {
            transform.parent.position = new Vector3(1.09f, -.94f);
        }
            transform.parent.Find("Shadow").GetComponent<SpriteRenderer>().enabled = true;
    }

    public void SetTarget(string targetName) {
        target = targetName;
    }

    /// <summary>
    /// Only the door target reacts. Clearing the target afterwards makes every later swipe do
    /// nothing until SetTarget runs again.
    /// </summary>
    public void Swipe() {
        if (target == "Door") {
            SFXManager.instance.PlayEnvironmentSFX("DoorBreak2");
            GameObject.Find("OfficeDoorHole").GetComponent<SpriteRenderer>().enabled = true;
            target = ""; //Change target so this event doesn't trigger for other swipes
        }
    }
}
