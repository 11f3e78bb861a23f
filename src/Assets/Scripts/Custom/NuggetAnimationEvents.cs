/*
 * Animation-event handlers for the Nugget NPC; each public method triggers sounds, particles,
 * sprite swaps, tweens or calls on other scene objects. Two counters, gouges and digs, count how
 * often the gouge and dig events have fired. Both are zeroed when environmentDataController raises
 * its time-period event, so every period starts again from the first gouge and the first hole
 * sprite. The anti-goo shot and the guppy throw are tween chains whose completion callbacks apply
 * their effects. The guppy throw also picks its path from quest entry states and calls RemoveWait
 * when its first tween lands.
 */
using UnityEngine;
using DG.Tweening;
using PixelCrushers.DialogueSystem;

public class NuggetAnimationEvents : AnimationEvents
{
    //Felix gouges in classrooms but digs in hallways, courtyard, etc
    private int gouges;
    private int digs;

    [SerializeField] private Sprite mouthOpen;
    [SerializeField] private Sprite mouthClose;
    [SerializeField] private NPCBehavior NuggetNPC;
    [SerializeField] private ParticleSystem brainBlood;
    [SerializeField] private SpriteMask gashMask;
    [SerializeField] private SpriteRenderer guppySprite; //Guppy in Regis hand
    [SerializeField] private EnvironmentDataController environmentDataController;
    [SerializeField] private Transform antiGooProjectile;
    [SerializeField] private Transform projectileSpawnPoint;
    [SerializeField] private ParticleSystem antiGooParticles;
    /// <summary>
    /// Set by SetAntiGooTarget before FireAntiGoo and read again in the tween callback, so the
    /// value at landing decides which target is cured.
    /// </summary>
    private string antiGooTarget;

    /// <summary>
    /// Subscribes on enable and unsubscribes on disable, so the counters reset only while this
    /// component is active and no handler stays attached after it is disabled.
    /// </summary>
    private void OnEnable(){
        environmentDataController.timePeriodUpdated.OnEventRaised += ResetAnimatorValues;
    }

    private void OnDisable(){
        environmentDataController.timePeriodUpdated.OnEventRaised -= ResetAnimatorValues;
    }

    private void ResetAnimatorValues()
    {
        gouges = 0;
        digs = 0;
    }

    //Function for animator

    public void GougeEye(){
        // In a classroom, alternates by the parity of gouges: 0 gives Gouge1, 1 gives Gouge2, 2
        // gives Gouge1 again. Any other room enables the ECHoleSingle sprite instead and leaves
        // gouges unchanged.
        if(NuggetNPC.GetMyRoom() == Room.Classroom){
            if(gouges % 2 == 0){
                Gouge1();
            }
            else{
                Gouge2();
            }
            gouges += 1;
            return;
        }
        //HACK: Felix digs holes in the Courtyard, Cafeteria, Hallways
        SFXManager.instance.PlayEnvironmentSFX("DoorBreak2");
        GameObject.Find("ECHoleSingle").GetComponent<SpriteRenderer>().enabled = true;
    }

    private void Gouge1(){
        FindObjectOfType<Felix>().Gouge1();
    }

    private void Gouge2(){
        FindObjectOfType<Felix>().Gouge2();
    }

    public void OpenMouthEat(){
        NuggetNPC.OverrideHeadSprite(mouthOpen);
    }

    /// <summary>
    /// The eating sound and brain blood particles fire on the close, not the open, so they line up
    /// with the bite.
    /// </summary>
    public void CloseMouthEat(){
        NuggetNPC.OverrideHeadSprite(mouthClose);
        SFXManager.instance.PlayEnvironmentSFX("CreatureEating");
        brainBlood.Play();
    }

    public void BangHead(){//Cafeteria
        // The hit sound plays only in the Hallway during MorningTime or in the Cafeteria during
        // LunchTime, with the location read from the CurrentLocation dialogue variable; anywhere
        // else the event does nothing.
        if(PixelCrushers.DialogueSystem.DialogueLua.GetVariable("CurrentLocation").asString == "Hallway" && environmentDataController.GetCurrentTime() == TimePeriod.MorningTime){
            SFXManager.instance.PlayEnvironmentSFX("SubtleHit");
        }
        else if(PixelCrushers.DialogueSystem.DialogueLua.GetVariable("CurrentLocation").asString == "Cafeteria" && environmentDataController.GetCurrentTime() == TimePeriod.LunchTime){
            SFXManager.instance.PlayEnvironmentSFX("SubtleHit");
        }
    }

    public void StabPlayerHead(){
        NPCManager.Instance.GetPlayerController().SetOverlay("Gash");
        gashMask.enabled = true;
    }

    public void RipOffHead(){
        NPCManager.Instance.GetPlayerController().SetAnimatorTrigger("Decapitation");
        SFXManager.instance.PlayEnvironmentSFX("PlantRip", 1);
        // Turns off the gash mask that StabPlayerHead enabled, while the decapitation trigger runs
        // and the player's head sprite is hidden.
        gashMask.enabled = false;
        NPCManager.Instance.GetPlayerController().SetHeadSpriteEnabled(false);
    }

    //KICK FUNCTIONS
    public override void Kick(){
        GameObject.Find("Cafeteria_Table_Long").GetComponent<Animator>().SetTrigger("Kick");
    }

    public override void SetKissExpression(){
        NuggetNPC.SetPortraitIndex(10);
    }

    public override void ResetExpression(){
        NuggetNPC.SetPortraitIndex(6);
    }

    //Digging a hole
    public void DigHole(){
        SFXManager.instance.PlayEnvironmentSFX("Sand");
        // Shows hole sprite number digs and then increments it, so repeated digs step through
        // sprites 0, 1, 2 and so on until the time-period reset returns them to 0.
        GameObject.Find("NuggetHole").GetComponent<SpriteSwapper>().SetSprite(digs);
        GameObject.Find("NuggetHoleDirtParticles").GetComponent<ParticleSystem>().Play();
        digs += 1;
    }

    public void SetAntiGooTarget(string target){
        antiGooTarget = target;
    }

    public void FireAntiGoo(){
        // Each shot starts at the spawn point and flies to a fixed destination for each target; a
        // target that matches none of the three leaves dest at the origin.
        antiGooProjectile.position = projectileSpawnPoint.position;
        Vector3 dest = Vector3.zero;
        SFXManager.instance.PlayEnvironmentSFX("AntiGooLaserFire");
        if(antiGooTarget == "Booboo"){
            dest = new Vector3(1.462f,-.484f);
        }
        else if(antiGooTarget == "Bunny1"){
            dest = new Vector3(1.542f,-.296f);
        }
        else if(antiGooTarget == "Bunny2"){
            dest = new Vector3(1.694f,-.205f);
        }
        // Pointing the transform's right axis at dest turns the projectile to face its path.
        antiGooProjectile.right = dest - antiGooProjectile.position;
        // The flight takes 0.1 s at constant speed. On landing, the callback cures the target,
        // parks the projectile at (0,20) and plays impact particles at dest. Curing Bunny1 sets
        // the target to Bunny2, so the next FireAntiGoo hits the second bunny without another
        // SetAntiGooTarget call.
        antiGooProjectile.DOMove(dest, .1f).SetEase(Ease.Linear).OnComplete(() => {
            if(antiGooTarget == "Booboo"){
                FindAnyObjectByType<BoobooBehavior>().GetCured();
            }
            else if(antiGooTarget == "Bunny1"){
                GameObject.Find("FinalBunnyPG1").GetComponent<FinalBunnyBehavior>().GetCured();
                SetAntiGooTarget("Bunny2");
                SFXManager.instance.PlayEnvironmentSFX("RabbitDeath");
            }
            else if(antiGooTarget == "Bunny2"){
                GameObject.Find("FinalBunnyPG2").GetComponent<FinalBunnyBehavior>().GetCured();
                SFXManager.instance.PlayEnvironmentSFX("RabbitDeath");
            }
            antiGooProjectile.transform.position = new Vector3(0,20);//HACK
            antiGooParticles.transform.position = dest;
            antiGooParticles.Play();
        });
    }

    //FINALS
    public void ThrowGuppy(){
        // Hides the guppy in Regis's hand and its child mask sprite, then places the separate
        // ThrownGuppyLab2 object at a fixed start point.
        guppySprite.enabled = false;
        guppySprite.transform.GetChild(0).GetComponent<SpriteRenderer>().enabled = false;//mask
        Transform thrownGuppy = GameObject.Find("ThrownGuppyLab2").transform;
        thrownGuppy.position = new Vector3(-1.15f,-.63f);
        // Picks the throw by the first FinalLab2 entry, in order 1, 2, 3, that is not at Success;
        // the final branch runs only when all three are Success. Example: entry 1 at Success and
        // entry 2 in any other state gives the FishNow path.
        if(QuestLog.GetQuestEntryState("FinalLab2",1) != QuestState.Success){
            // Every branch follows the same chain: a 0.5 s linear flight, then the flop sound,
            // Regis's interaction after 0.25 s, and a 0.25 s second tween ending at (0,20).
            // RemoveWait runs when the first tween completes, not the second.
            thrownGuppy.DOLocalMove(new Vector3(-.057f,.457f), .5f).SetEase(Ease.Linear).OnComplete(() => {
                SFXManager.instance.PlayEnvironmentSFX("FishFlop");
                NPCManager.Instance.GetNPC("Regis").DelayStartInteract(.25f, "FishDetected");
                thrownGuppy.DOLocalMove(new Vector3(-0.132f,-0.281f), .25f).SetEase(Ease.Linear).OnComplete(() => {
                    thrownGuppy.transform.position = new Vector3(0,20);
                });
                environmentDataController.RemoveWait();
            });
        }
        else if(QuestLog.GetQuestEntryState("FinalLab2",2) != QuestState.Success){
            // This branch and the final one also knock Regis back with the StumbleBack trigger and
            // a straight-line walk to a fixed point before his interaction starts.
            thrownGuppy.DOLocalMove(new Vector3(.613f,-.273f), .5f).SetEase(Ease.Linear).OnComplete(() => {
                NPCManager.Instance.GetNPC("Regis").SetAnimatorTrigger("StumbleBack");
                NPCManager.Instance.GetNPC("Regis").WalkStraightLine(new Vector3(.937f,-.494f),.5f,null,false);
                SFXManager.instance.PlayEnvironmentSFX("FishFlop");
                NPCManager.Instance.GetNPC("Regis").DelayStartInteract(.25f, "FishNow");
                thrownGuppy.DOLocalMove(new Vector3(.74f,-0.785f), .25f).SetEase(Ease.Linear).OnComplete(() => {
                    thrownGuppy.transform.position = new Vector3(0,20);//HACK to chek if animating or not
                });
                environmentDataController.RemoveWait();
            });
        }
        else if(QuestLog.GetQuestEntryState("FinalLab2",3) != QuestState.Success){
            thrownGuppy.DOLocalMove(new Vector3(.0f,.0f), .5f).SetEase(Ease.Linear).OnComplete(() => {
                SFXManager.instance.PlayEnvironmentSFX("FishFlop");
                NPCManager.Instance.GetNPC("Regis").DelayStartInteract(.25f, "FishMissile");
                thrownGuppy.DOLocalMove(new Vector3(-0.132f,-0.281f), .25f).SetEase(Ease.Linear).OnComplete(() => {
                    thrownGuppy.transform.position = new Vector3(0,20);
                });
                environmentDataController.RemoveWait();
            });
        }
        else{
            thrownGuppy.DOLocalMove(new Vector3(.825f,-.228f), .5f).SetEase(Ease.Linear).OnComplete(() => {
                NPCManager.Instance.GetNPC("Regis").SetAnimatorTrigger("StumbleBack");
                NPCManager.Instance.GetNPC("Regis").WalkStraightLine(new Vector3(1.275f,-.494f),.5f,null,false);
                SFXManager.instance.PlayEnvironmentSFX("FishFlop");
                NPCManager.Instance.GetNPC("Regis").DelayStartInteract(.25f, "Fish");
                thrownGuppy.DOLocalMove(new Vector3(.74f,-0.785f), .25f).SetEase(Ease.Linear).OnComplete(() => {
                    thrownGuppy.transform.position = new Vector3(0,20);
                });
                environmentDataController.RemoveWait();
            });
            
        }
    }
}
