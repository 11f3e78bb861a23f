/*
 * Shows 50 shelf sprites, shaded for locked monstermon and white for saved ones, and bounces a
 * random unlocked one every 1.5 s while the period is bedroom time. Owning all 50 sets a Lua flag
 * and starts a pulsing rug glow. StartPortalJump is the finale. It holds a wait on
 * environmentDataController, cancels bouncing and jumps the 50 sprites into the rug one by one. It
 * then plays portal and glow effects and calls NuggetCult, and the wait is released at the end.
 * activeMons is the shared list that bouncing, the 50 count and GetFirstMon rely on.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using PixelCrushers.DialogueSystem;
using UnityEngine;

public class MonstermonShelvesController : MonoBehaviour
{
    [SerializeField]
    private SpriteRenderer[] mmSprites;
    /// <summary>
    /// Holds the indices of the unlocked sprites. BounceMons picks from it, and a count of 50 means
    /// all are owned.
    /// </summary>
    private List<int> activeMons = new List<int>();
    /// <summary>
    /// Set by StartPortalJump to end BounceMons; InitializeMonstermon clears it again.
    /// </summary>
    private bool cancelBounce = false;
    [SerializeField]
    private SpriteRenderer rugGlow;
    [SerializeField]
    private SpriteRenderer glowGradient;
    [SerializeField]
    private ParticleSystem jumpParticles;
    [SerializeField]
    private ParticleSystem portalParticles;
    [SerializeField]
    private ParticleSystem lightParticles;
    [SerializeField]
    private EnvironmentDataController environmentDataController;

    public void InitializeMonstermon()
    {
        SaveData save = EnvironmentManager.Instance.GetSaveData();
        // Black at 25% alpha marks a locked monstermon.
        Color shade = new Color(0, 0, 0, 0.25f);
        activeMons.Clear();
        
        // Both save.monstermon and mmSprites must hold at least 50 entries.
        for (int i = 0; i < 50; i++)
        {
            if (save.monstermon[i] == false)
            {
                mmSprites[i].color = shade;

            }
            else
            {
                mmSprites[i].color = Color.white;
                activeMons.Add(i);

            }
        }

        if (activeMons.Count > 0)
        {
            cancelBounce = false;
            StartCoroutine(BounceMons());

            if (activeMons.Count == 50)
            {
                StartRugGlow();
            }
        }
    }

    IEnumerator BounceMons()
    {
        yield return new WaitForSeconds(0.75f);
        
        // The loop condition is checked only between 1.5 s waits, so bouncing can continue up to
        // 1.5 s after a cancel or a period change.
        while ((environmentDataController.GetCurrentTime() == TimePeriod.BedroomTime) && (cancelBounce == false))
        {
            yield return new WaitForSeconds(1.5f);
            // The int overload excludes the max, so any index from 0 to Count-1 can be picked.
            int iSelected = Random.Range(0, activeMons.Count);

            // Each shelf sprite needs an Animator with a "Bounce" trigger.
            mmSprites[activeMons[iSelected]].GetComponent<Animator>().SetTrigger("Bounce");
        }
        
        // Kills the rug glow tweens, including the endless pulse from StartRugGlow, once bouncing
        // stops.
        rugGlow.DOKill();
        
        
        
    }

    void GetFirstMon()
    {
        mmSprites[0].color = Color.white;
        // The 0.75 s lead-in in BounceMons lets index 0 be added below before the first pick.
        if (activeMons.Count == 0)
        {
            StartCoroutine(BounceMons());
        }
        
        if (activeMons.Contains(0) == false)
        {
            activeMons.Add(0);
            
            // Reaching 50 here means index 0 was the last one missing.
            if (activeMons.Count == 50)
            {
                StartRugGlow();
            }
        }
        
        
        
    }

    IEnumerator StartPortalJump()
    {
        environmentDataController.AddWait();
        cancelBounce = true;
        NPCManager.Instance.GetPlayerController().WalkStraightLine(new Vector2(-0.225f, -0.5f), 0, () =>
        {
            NPCManager.Instance.GetPlayerController().SetDirection(true);
        });
        NPCManager.Instance.SetCameraToTransform(transform);
        
        yield return new WaitForSeconds(1);
        
        // Jumps start 0.1 s apart and each path takes 0.5 s. Index 49 starts at 5.0 s and lands at
        // about 5.5 s, while portalParticles starts at 5.0 s.
        for (int i = 0; i < 50; i++)
        {
            yield return new WaitForSeconds(0.1f);
            JumpIntoHole(i);
        }
        portalParticles.Play();
        yield return new WaitForSeconds(1);
        
        // Fades up over 3 s, then back over 3 s, for 6 s in all.
        glowGradient.DOFade(1, 3).SetLoops(2,LoopType.Yoyo);
        
        //get kevin to revert into kevin's roots
        FindAnyObjectByType<NuggetCult>().AscendFromTheRug();
        SFXManager.instance.FadeOutMusic(1,"None");
        SFXManager.instance.PlayEnvironmentSFX("RevertKevin");
        
        yield return new WaitForSeconds(3);
        // The 5 s rug fade keeps running after the wait is released below.
        rugGlow.DOFade(0, 5);
        portalParticles.Stop();
        environmentDataController.RemoveWait();
    }

    void JumpIntoHole(int index)
    {
        Transform mm = mmSprites[index].transform;

        SFXManager.instance.PlayEnvironmentSFX("Boing");
        // A random landing point inside the rug area, also used for the landing particles.
        Vector3 dest = new Vector3(Random.Range(0.196f, 0.735f), Random.Range(-0.425f, -0.595f));
        // The midpoint x of the sprite and the landing point, plus 0.12 in y, offset by this
        // object's position, gives a linear hop over the rug.
        Vector3 arc = this.transform.position + new Vector3((mm.position.x + dest.x)/2,0.12f,0);
        Vector3[] movement = {arc, dest};
        mm.DOPath(movement, 0.5f, PathType.Linear).SetEase(Ease.Linear).OnComplete(()=> {
            // Index 0 lands first, so it stops the light particles and the endless pulse tween
            // before the alpha steps begin.
            if (index == 0)
            {
                lightParticles.Stop();
                rugGlow.DOKill();
            }

            // Alpha grows with each landing, from 0 at index 0 to 0.98 at index 49.
            rugGlow.color = new Color(1,1,1,index*0.02f);
            mmSprites[index].enabled = false;
            jumpParticles.transform.position = dest;
            jumpParticles.Play();
        });
    }

    void StartRugGlow()
    {
        
        
        
        // Sets a Dialogue System Lua variable that dialogue can read.
        DialogueLua.SetVariable("Master.AllMonstermon", true);
        // SetLoops(-1) pulses between the current alpha and 0.4 until a DOKill stops it.
        rugGlow.DOFade(0.4f, 1).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.Linear);
        lightParticles.Play();
    }
}
