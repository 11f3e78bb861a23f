/*
 * Runs the janitor's mop beatings. SetMopTarget picks the victim and zeroes totalHits, and each
 * MopHit then escalates by hit count. For people, the first hit knocks them down, the second one
 * bloodies them, and every later hit only sprays gore. JumpAttackHit handles the jump attack,
 * which also kills the gator during the scene where Linda is being killed.
 */
using UnityEngine;
using DG.Tweening;
using PixelCrushers.DialogueSystem;

public class JanitorAnimationEvents : AnimationEvents
{
    private int totalHits = 0;
    [SerializeField] private ParticleSystem mopBlood;
    private string mopTarget;
    [SerializeField] private Transform bloodCollision;
    [SerializeField] private Transform shadow;

    public void SetMopTarget(string targetName) {
        mopTarget = targetName;
        totalHits = 0;
    }

    /// <summary>
    /// Moves the blood collision to the shadow's position, so blood particles land at the janitor's
    /// current floor level.
    /// </summary>
    public void UpdateBloodCollision() {
        bloodCollision.position = shadow.position;
    }

    void PlayRandomGoreSplat() {
        UpdateBloodCollision();
        mopBlood.Play();
        // The integer Random.Range excludes 3, so this picks "GoreSplat1" or "GoreSplat2".
        SFXManager.instance.PlayEnvironmentSFX("GoreSplat"+UnityEngine.Random.Range(1,3).ToString());
    }
    
    public void MopHit() {
        switch (mopTarget) {
            // The box is not a beating. It becomes an interactable object showing sprite 1, and
            // the hit count has no effect here.
            case "Applesoft":
                GetComponentInParent<Janitor>().SetApplesoftBox(false);
                var interactable = GameObject.Find("ApplesoftBoxInteractable").GetComponent<InteractableObjectBehavior>();
                interactable.SetSprite(1);
                interactable.SetInteractableObject(true);
                break;
            case "Player":
            // Hit 0 knocks the player down. Hit 1 sets portrait 2 and starts the gore, and hits 2
            // and up only spray gore.
            if (totalHits == 0) {
                SFXManager.instance.PlayEnvironmentSFX("BasicHit");
                NPCManager.Instance.GetPlayerController().SetAnimatorTrigger("FallDown");
            }
            else if (totalHits == 1) { NPCManager.Instance.GetPlayerController().SetPortraitIndex(2);
                PlayRandomGoreSplat();
            }
            else
            {
                PlayRandomGoreSplat();
            }
                break;
            // Monty and Felix follow the same steps as the player. They also get a GettingBeaten
            // status, a bloody sprite, and a blood spatter that fades in over two seconds.
            case "Monty":
                if (totalHits == 0)
                {
                    SFXManager.instance.PlayEnvironmentSFX("BasicHit");
                    NPCManager.Instance.GetNPC("Monty").SetAnimatorTrigger("FallDown");
                    NPCManager.Instance.GetNPC("Monty").UpdateNPCStatus("GettingBeaten");
                }
                else if (totalHits == 1) {
                    FindObjectOfType<Monty>().ApplyBloodyBody();
                    NPCManager.Instance.GetNPC("Monty").SetPortraitIndex(2);
                    GameObject.Find("MontyBloodSpatter").GetComponent<SpriteRenderer>().DOFade(1, 2);
                    PlayRandomGoreSplat();
                }
                else {
                    PlayRandomGoreSplat();
                }
                break;
            case "Felix":
                if (totalHits == 0)
                {
                    SFXManager.instance.PlayEnvironmentSFX("BasicHit");
                    NPCManager.Instance.GetNPC("Felix").SetAnimatorTrigger("FallDown");
                    NPCManager.Instance.GetNPC("Felix").UpdateNPCStatus("GettingBeaten");
                }
                else if (totalHits == 1) {
                    FindObjectOfType<Felix>().ApplyBloodyHead();
                    NPCManager.Instance.GetNPC("Felix").SetPortraitIndex(10);
                    GameObject.Find("FelixBloodSpatter").GetComponent<SpriteRenderer>().DOFade(1, 2);
                    PlayRandomGoreSplat();
                }
                else {
                    PlayRandomGoreSplat();
                }
                break;
            // Linda's hits do nothing, though the count still goes up.
            case "Linda":
                break;
            // Any other target, including none set, sprays gore on every hit.
            default:
                PlayRandomGoreSplat();
                break;
        }
        // The count goes up after every case, so the first hit after SetMopTarget sees 0.
        totalHits++;
    }

    public void JumpAttackHit() {
        SFXManager.instance.PlayEnvironmentSFX("GoreSplat2");
        mopBlood.Play();
        // Reads the janitor's Status field from the Dialogue System's Lua actor table. Only
        // "KillingLinda" sets off the gator's death.
        if (DialogueLua.GetActorField("Janitor", "Status").AsString == "KillingLinda") {
            GameObject.Find("Gator").GetComponent<Gator>().GatorDie();
        }
    }

}
