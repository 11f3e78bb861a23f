/*
 * Drives turrets that track the player with laser lines, fire projectiles along them, and react to
 * whatever each shot hits. activatedTurret is the shared state: -1 means no tracking, 0 to 2
 * selects the single turret that FollowPlayer steers and FireProjectile fires from, and 3 marks
 * the all-turret mode run by ActivateAll. Every frame, a raycast from each tracking turret toward
 * the player is cached in laserData. An empty hit means a clear line, and in that case the firing
 * code kills the player; otherwise it acts on the object in the way. Waits on
 * environmentDataController are added and removed around each firing sequence, and ResetLaserArray
 * restores the scene when the time period changes.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using PixelCrushers.DialogueSystem;
using UnityEngine;

public class LaserArrayBehavior : MonoBehaviour
{
   /// <summary>
   /// Raises the time-period event that triggers a reset, and receives the AddWait and RemoveWait
   /// calls held during firing sequences.
   /// </summary>
   [SerializeField] private EnvironmentDataController environmentDataController;
   /// <summary>
   /// Set once any turret starts following; ResetLaserArray does nothing while it is false.
   /// </summary>
   private bool activated;
   [SerializeField] private Transform[] turrets;
   [SerializeField] private LineRenderer[] laserLine;
   /// <summary>
   /// -1 for none, 0 to 2 for one tracking turret, and 3 while ActivateAll drives all turrets at
   /// once. FireProjectile also reads it as the index for its turret, projectile and explosion.
   /// </summary>
   private int activatedTurret;
   [SerializeField] private Transform playerTransform;
   [SerializeField] private float followSpeed;
   [SerializeField] private SpriteRenderer shatter1, shatter2, antiGooGlow1, antiGooGlow2;
   [SerializeField] private Transform[] projectile;
   [SerializeField] private ParticleSystem[] laserExplosion;
   [SerializeField] private RegisMonsterBehavior regis;
   [SerializeField] private LindaKaijuBehavior linda;
   [SerializeField] private Davey davey;
   [SerializeField] private ParticleSystem antiGoo1Particles, antiGoo2Particles;
  
   [SerializeField] private SpriteRenderer gooCrack1, gooCrack2, gooOrb, gooOrbFlare;
   [SerializeField] private ParticleSystem gooOrbParticles;
  
   /// <summary>
   /// Indexed by fixed position: Regis hits during quest entry 3 turn off 0, 1 and 4, breaking a
   /// tank turns off 2 or 3, and 5 is the only one ActivateAll leaves on.
   /// </summary>
   [SerializeField] private Collider2D[] colliders;

   private void OnEnable()
   {
      // Subscribed here and removed in OnDisable, so a disabled array receives no resets.
      environmentDataController.timePeriodUpdated.OnEventRaised += ResetLaserArray;
   }

   private void OnDisable()
   {
      environmentDataController.timePeriodUpdated.OnEventRaised -= ResetLaserArray;
   }

   void ResetLaserArray()
   {
      if (activated)
      {
         gooCrack1.enabled=false;
         SetAllColliders(true);
         activatedTurret = -1;
         // Ends any tracking loop and any FireProjectile still in its delay; StopFollow then hides
         // all three laser lines.
         StopAllCoroutines();
         StopFollow();
      
         shatter1.enabled = false;
         shatter2.enabled = false;
         antiGooGlow1.enabled = true;
         antiGooGlow2.enabled = true;
         antiGoo2Particles.Stop();
         antiGoo1Particles.Stop();
         // Restores the second stream's sorting order, which BreakAntiGoo raises to 5 during quest
         // entry 4.
         antiGoo2Particles.GetComponent<UnityEngine.Rendering.SortingGroup>().sortingOrder = -9;
         activated = false;
      }
   }
   void FollowPlayer1()
   {
      StartCoroutine(FollowPlayer(0));

   }

   /// <summary>
   /// Latest raycast per turret, kept between frames so the firing code can tell whether the last
   /// aim was blocked. Its length of 3 is also how many turrets FireAllLasers and RunShootOrb step
   /// through.
   /// </summary>
   RaycastHit2D[] laserData = new RaycastHit2D[3];

   /// <summary>
   /// Runs until activatedTurret becomes -1, so StopFollow or a reset ends it; a value of 3 from
   /// ActivateAll keeps it running too.
   /// </summary>
   IEnumerator FollowPlayer(int turret)
   {
      activated = true;
      activatedTurret = turret;
      laserLine[turret].enabled = true;
      NPCManager.Instance.SetCameraToTransform(turrets[turret]);
      SFXManager.instance.PlayEnvironmentSFX("MontyArms");
      while (activatedTurret != -1)
      {

         // Yielding first means the first aim update happens on the next frame.
         yield return null;
         // Points the turret's up axis away from the player, so -up faces the player. Example: a
         // turret at (0,5) and the player at (0,0) give up = (0,1), and the ray is cast downward.
         turrets[turret].transform.up = (turrets[turret].position - playerTransform.position).normalized;
         laserLine[turret].SetPosition(0, turrets[turret].transform.position);
         // The ray only reaches as far as the player, so a hit means something on the mask lies
         // between turret and player, and no hit means a clear shot.
         laserData[turret] = Physics2D.Raycast(turrets[turret].position, -turrets[turret].transform.up,
            Vector2.Distance(turrets[turret].position, playerTransform.position), 8192);
         if (laserData[turret])
         {
            laserLine[turret].SetPosition(1, laserData[turret].point);
         }
         else
         {
            laserLine[turret].SetPosition(1, playerTransform.position);
         }
         
      }

   }

   void SetAllColliders(bool on)
   {
      foreach (var col in colliders)
      {
         col.enabled = on;
      }
   }
   IEnumerator ActivateAll()
   {
      // Only collider 5 stays enabled while all turrets track.
      SetAllColliders(false);

      colliders[5].enabled = true;
      // 3 marks all-turret mode; FireAllLasers leaves this loop by overwriting it with a turret
      // index.
      activatedTurret = 3;
      for (int x = 0; x < turrets.Length; x++)
      {
         laserLine[x].enabled = true;
      }

      NPCManager.Instance.GetNPC("Davey").DelayStartInteract(1, "Cover");
      SFXManager.instance.PlayEnvironmentSFX("MontyArms");
      while (activatedTurret == 3)
      {
         yield return null;
         // Uses a fixed count of 3, matching laserData rather than turrets.Length.
         for (int x = 0; x < 3; x++)
         {
            turrets[x].transform.up = (turrets[x].position - playerTransform.position).normalized;
            laserLine[x].SetPosition(0, turrets[x].transform.position);
            laserData[x] = Physics2D.Raycast(turrets[x].position, -turrets[x].transform.up,
               Vector2.Distance(turrets[x].position, playerTransform.position), 8192);
            SetLaserPos(laserLine[x], laserData[x]);
         }
      }

   }

   /// <summary>
   /// Ends the beam at the hit point when something blocks it, and at the player's position when
   /// the line is clear.
   /// </summary>
   void SetLaserPos(LineRenderer lr, RaycastHit2D rc)
   {
      if (rc)
      {
         lr.SetPosition(1, rc.point);
      }
      else
      {
         lr.SetPosition(1, playerTransform.position);
      }
   }

   void StopFollow()
   {
      // Setting -1 ends both tracking loops on their next frame.
      activatedTurret = -1;
      for (int x = 0; x < 3; x++)
      {
         laserLine[x].enabled = false;
      }
   }

   /// <summary>
   /// Fires from turret activatedTurret using the aim cached in laserData. The tween callbacks read
   /// the field only when the tween finishes, about 0.85 s after the call, so activatedTurret must
   /// stay unchanged until then; this is why StopFollow comes last in each callback.
   /// </summary>
   IEnumerator FireProjectile()
   {
      NPCManager.Instance.AddCameraTarget(turrets[activatedTurret]);
      // Held through the 0.75 s delay and the 0.1 s flight, and released in the tween callback.
      environmentDataController.AddWait();

      yield return new WaitForSeconds(.75f);
      projectile[activatedTurret].position = turrets[activatedTurret].position;
      SFXManager.instance.PlayEnvironmentSFX("BeepBoopLaser");
      // No hit on the last raycast means the path to the player was clear, so the shot is lethal.
      if (!laserData[activatedTurret])
      {
         environmentDataController.SetPlayerState(PlayerState.Dead, false);
         projectile[activatedTurret].right = turrets[activatedTurret].position - playerTransform.position;
         projectile[activatedTurret].DOMove(playerTransform.position, .1f).SetEase(Ease.Linear).OnComplete(() =>
         {
            NPCManager.Instance.GetPlayerController().HeadExplode("HideLaser");
            // Parks the projectile at (0,20) until its next shot.
            projectile[activatedTurret].position = new Vector3(0,20);
            laserExplosion[activatedTurret].transform.position = playerTransform.position;
            laserExplosion[activatedTurret].Play();
            StopFollow();
            environmentDataController.RemoveWait();
         });
      }
      else
      {
         projectile[activatedTurret].right = turrets[activatedTurret].position - (Vector3)laserData[activatedTurret].point;
         projectile[activatedTurret].DOMove(laserData[activatedTurret].point, .1f).SetEase(Ease.Linear).OnComplete(() =>
         {
            projectile[activatedTurret].position = new Vector3(0,20);
            laserExplosion[activatedTurret].transform.position = laserData[activatedTurret].point;
            laserExplosion[activatedTurret].Play();
            // The hit object's name picks the reaction; any name not listed only gets the
            // explosion.
            switch (laserData[activatedTurret].transform.name)
            {
               case "RegisHeadLaserTrigger":
                  regis.HitByLaser();
                  // While FinalLab3 entry 3 is active, a hit on Regis also turns off colliders 0,
                  // 1 and 4.
                  if (QuestLog.GetQuestEntryState("FinalLab3", 3) == QuestState.Active)
                  {
                     colliders[0].enabled = false;
                     colliders[1].enabled = false;
                     colliders[4].enabled = false;
                  }
                  break;
               case "RegisMoleTrigger":
                  regis.HitByLaserMole();
                  if (QuestLog.GetQuestEntryState("FinalLab3", 3) == QuestState.Active)
                  {
                     colliders[0].enabled = false;
                     colliders[1].enabled = false;
                     colliders[4].enabled = false;
                  }
                  break;
               case "GooTank1":
                  BreakAntiGoo(true);
                  break;
               case "GooTank2":
                  BreakAntiGoo(false);
                  break;
               case "LindaHeadLaserTrigger":
                  linda.GetHitByLaser();
                  regis.SetAnimatorTrigger("Idle");

                  break;
               case "GooOrbCollider":
                  gooCrack1.enabled=true;

                  SFXManager.instance.PlayEnvironmentSFX("SmallShatter");
                  NPCManager.Instance.GetNPC("Davey").DelayStartInteract(.5f,"OrbFail");
                  break;
               
            }

            environmentDataController.RemoveWait();
            StopFollow();
         });
      }

      
      
   }

   /// <summary>
   /// Picks the first turret, in order 0 to 2, whose last ray was clear and fires it, which kills
   /// the player. Example: a blocked ray for 0 and a clear one for 1 give activatedTurret = 1. Only
   /// when all three rays were blocked does the orb sequence run instead.
   /// </summary>
   void FireAllLasers()
   {
      environmentDataController.AddWait();
      for (int x = 0; x < laserData.Length; x++)
      {
         if (!laserData[x])
         {
            // Changing the value from 3 also ends ActivateAll's loop, which freezes the lasers
            // where they last aimed.
            activatedTurret = x;
           
            StartCoroutine(FireProjectile());
            environmentDataController.RemoveWait();
            return;
         }
      }
      StartCoroutine(RunShootOrb());
      environmentDataController.RemoveWait();
   }

   /// <summary>
   /// Shoots straight at the player's position in 0.2 s whatever laserData holds; the turret index
   /// chooses which goo effect plays on impact.
   /// </summary>
   void FinalFireLaser(int turret)
   {
      projectile[turret].right = turrets[turret].position - playerTransform.position;
      projectile[turret].position = turrets[turret].position;
      SFXManager.instance.PlayEnvironmentSFX("BeepBoopLaser");
      projectile[turret].DOMove(playerTransform.position, .2f).SetEase(Ease.Linear).OnComplete(() =>
      {
         projectile[turret].position = new Vector3(0,20);
         laserExplosion[turret].transform.position = playerTransform.position;
         laserExplosion[turret].Play();
         laserLine[turret].enabled = false;
         if (turret == 0)
         {
            gooCrack1.enabled = true;
            SFXManager.instance.PlayEnvironmentSFX("SmallShatter");
         }
         else if (turret == 1)
         {
            gooCrack2.enabled = true;
            SFXManager.instance.PlayEnvironmentSFX("SmallShatter");
         }
         else if (turret == 2)
         {
            gooOrb.enabled = false;
            gooOrbFlare.enabled = false;
            gooOrbParticles.Play();
            gooCrack1.enabled = false;
            gooCrack2.enabled = false;
            SFXManager.instance.PlayEnvironmentSFX("Shatter");
            SFXManager.instance.DelayEnvironmentSFX("CannonExplosion",.1f);
            FindAnyObjectByType<Com.LuisPedroFonseca.ProCamera2D.ProCamera2DShake>().Shake(0);
            SFXManager.instance.StopMusic();
         }
      });
   }
   /// <summary>
   /// Fires turrets 0, 1 and 2 one second apart, so the orb breaks on the last shot, then waits one
   /// more second before the alarm and Davey's line.
   /// </summary>
   IEnumerator RunShootOrb()
   {
      environmentDataController.AddWait();
      for (int x = 0; x < laserData.Length; x++)
      {
        
         FinalFireLaser(x);
        yield return new WaitForSeconds(1);
                       
      }
      
      yield return new WaitForSeconds(1);
      SFXManager.instance.DelayEnvironmentSFX("LabAlarm",1);
      davey.FireDialogue("Fools");
      environmentDataController.RemoveWait();
   }
   
   

   /// <summary>
   /// true breaks tank 1 and false breaks tank 2. Each disables its own collider (2 or 3), and the
   /// FinalLab3 entry states choose what happens next.
   /// </summary>
   void BreakAntiGoo(bool first)
   {
      SFXManager.instance.PlayEnvironmentSFX("Shatter");
      SFXManager.instance.PlayEnvironmentSFX("AntiGooTankStream");
      if (first)
      {
        
          antiGoo1Particles.Play();
         shatter1.enabled = true;
         antiGooGlow1.enabled = false;
         colliders[2].enabled = false;
         // Regis reacts only at entry 2; otherwise the characters go idle and Davey comments.
         if (QuestLog.GetQuestEntryState("FinalLab3", 2) ==QuestState.Active)
         {
            regis.RegisGoo1();
         }
         else
         {
            regis.SetAnimatorTrigger("Idle");
            linda.SetAnimatorTrigger("Idle");
            NPCManager.Instance.GetNPC("Davey").DelayStartInteract(1.5f, "AntiGoo1Early");
         }
      }
      else
      {
          antiGoo2Particles.Play();
         shatter2.enabled = true;
         antiGooGlow2.enabled = false;
         colliders[3].enabled = false;
         // Checks entries 1 to 4 in order and acts on the first active one; if none is active,
         // only the shatter effects play.
         if (QuestLog.GetQuestEntryState("FinalLab3", 1) ==QuestState.Active)
         {
            NPCManager.Instance.GetNPC("Davey").DelayStartInteract(1.5f, "AntiGoo1Early");
         }
         else if (QuestLog.GetQuestEntryState("FinalLab3", 2) ==QuestState.Active)
         {
            NPCManager.Instance.GetNPC("Davey").DelayStartInteract(1.5f, "AntiGoo2Early");
         }
         else 
         if (QuestLog.GetQuestEntryState("FinalLab3", 3) ==QuestState.Active)
         {
            NPCManager.Instance.GetNPC("Davey").DelayStartInteract(1.5f, "AntiGoo2Early2");
         }
         else if (QuestLog.GetQuestEntryState("FinalLab3", 4) ==QuestState.Active)
         {
             // Raises the stream above the -9 that ResetLaserArray restores.
             antiGoo2Particles.GetComponent<UnityEngine.Rendering.SortingGroup>().sortingOrder =  5;
            regis.RegisGoo2();
         }
      }
   }

   /// <summary>
   /// Keeps a wait held for delay seconds.
   /// </summary>
   IEnumerator DelayRemoveWait(float delay)
   {
      environmentDataController.AddWait();
      yield return new WaitForSeconds(delay);
      environmentDataController.RemoveWait();
   }

   void ActivateGooLakeTurret()
   {
      print("turret rise form lake here");
      StartCoroutine(FollowPlayer(1));
   }

   void ActivateLastTurret()
   {
      StartCoroutine(FollowPlayer(2));

   }
}
