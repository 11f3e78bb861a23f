/*
 * Plays a lawn mower's run-over sequences: one that kills the player, one that hits Booboo, and
 * one where it runs into rocks. killPlayer is set by RunOverPlayer or RunOverBooboo and decides
 * which blood particles and which victim StartFrontParticles uses, so one of those two must run
 * first. The remaining public methods start particles, sounds, animator triggers and a portrait
 * change on request.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class LawnMowerBehavior : MonoBehaviour
{
    private Animator animator;
    [SerializeField] private ParticleSystem frontBloodParticles,frontBloodParticlesBooboo, bottomBloodParticles, gibbetParticles, gibbetsBottomParticles;
    [SerializeField] private SpriteMask[] mowerMasks;
    [SerializeField] private EnvironmentDataController environmentDataController;
    [SerializeField] private SimpleFollow maskFollower;
    /// <summary>
    /// Picks the victim for StartFrontParticles; it stays false until RunOverPlayer sets it.
    /// </summary>
    private bool killPlayer;
    private void Start()
    {
        animator = GetComponent<Animator>();
        // The masks stay off until RunOverPlayer turns them on.
        SetMasksEnabled(false);
    }

    void SetSortingOrder(int order)
    {
       gameObject.GetComponent<UnityEngine.Rendering.SortingGroup>().sortingOrder = order;
    }
    
   public void SetAnimatorTrigger(string trigger)
      {
         animator.SetTrigger(trigger);
      }

   public void StartFrontParticles()
   {
      SFXManager.instance.PlayEnvironmentSFX("Shred");
      gibbetParticles.Play();
      // When true, the player's animator is slowed; otherwise the Booboo found in the scene is run
      // over.
      if (killPlayer)
      {
         frontBloodParticles.Play();
         NPCManager.Instance.GetPlayerController().StartSlowAnimator();
      }
      else
      {
         frontBloodParticlesBooboo.Play();
         FindAnyObjectByType<BoobooBehavior>().RunOver();
      }
     
   }
   public void SetPlayerMowedHead()
   {
      NPCManager.Instance.GetPlayerController().SetPortraitIndex(14);
   }

   public void StartBottomParticles()
   {
      bottomBloodParticles.Play();
      gibbetsBottomParticles.Play();
      // Looks up the blood sprite by object name on each call and fades its alpha to 1 over 3
      // seconds.
      GameObject.Find("BoobooLawnMowerBlood").GetComponent<SpriteRenderer>().DOFade(1, 3);
   }

   void RunOverPlayer()
   {
                killPlayer = true;
               PlayerController pc = NPCManager.Instance.GetPlayerController();
               // The mask follower and masks are enabled only on this path.
               maskFollower.StartFollowing();
               SetMasksEnabled(true);
               SetAnimatorTrigger("StartWheels");
               SetAnimatorTrigger("Player");
               // Disables the player's collider, walks them to a fixed offset, then switches them
               // to crawling at sorting group -1 once the walk finishes.
               pc.SetCollider2D(false);
               pc.WalkStraightLine(new Vector2(-.225f,-1.063f), .5f, () =>
               {
                  pc.SetAnimatorBool("Crawling",true);
                  pc.SetAnimatorTrigger("CrawlIdle");
                  pc.SetSortingGroup(-1);
               });
                pc.SetAnimatorTrigger("FallDown");
                pc.DelayCallDeath(7, "LawnMower");
   }

   void SetMasksEnabled(bool on)
   {
      for (int i = 0; i < mowerMasks.Length; i++)
      {
         mowerMasks[i].enabled = on;
      }
   }
   void RunOverBooboo()
   {
      killPlayer = false;
      SetAnimatorTrigger("Booboo");
      SetAnimatorTrigger("StartWheels");
      
      NPCManager.Instance.GetNPC("Austin").DelayStartInteract(12f, "KindaBad");
      // Disables every child BoxCollider2D, which the player sequence does not do.
      foreach (var col in GetComponentsInChildren<BoxCollider2D>())
      {
         col.enabled = false;
      }
      
   }

   public void ResetSortingOrder()
   {
   }
   void RunIntoRocks()
   {
      // Holds a wait for 3.5 s while the mower starts its wheels and plays its normal run.
      StartCoroutine(DelayRemoveWait(3.5f));
      SetAnimatorTrigger("StartWheels");
      SetAnimatorTrigger("Normal");
      
   }

   IEnumerator DelayRemoveWait(float delay)
   {
      environmentDataController.AddWait();
      yield return new WaitForSeconds(delay);
      environmentDataController.RemoveWait();
   }

   public void PlaySFX(string sfxName)
   {
     SFXManager.instance.PlayEnvironmentSFX(sfxName);
   }
   public void PlayLoop(string sfxName) {
     SFXManager.instance.PlayLoopingSFX(sfxName, 1);
   }
   public void StopLoop() {
     SFXManager.instance.StopLoop();
   }
}
