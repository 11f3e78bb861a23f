/*
 * Handles the plant monster's grab, lift, rip and eat steps on Cindy by switching particles,
 * sprites and the face sprite. Only instances with onlyOne set run the lift, the shake
 * reparenting, the rip sound, the camera shake, Cindy's room change, Emmy's portrait and the wall
 * splatter. The body part moves through three states: FullRip shows it with a stream, StartEat
 * swaps it for the thrown part, and PlayEat hides that part behind a mouth burst.
 */
using UnityEngine;

public class PlantMonsterBehavior : BasicAnimatorBehavior
{
   [SerializeField]
   private bool onlyOne;
   [SerializeField]
   private ParticleSystem dirtParticles;
   [SerializeField]
   private Cindy cindy;
   [SerializeField]
   private Transform grabbyTentacle;
   [SerializeField]
   private SpriteRenderer bodyPart;
   [SerializeField]
   private ParticleSystem bodyPartStream;
   [SerializeField]
   private ParticleSystem bloodExplosion;
   [SerializeField]
   private SpriteRenderer thrownBodyPart;
   [SerializeField]
   private ParticleSystem thrownBodyPartStream;
   [SerializeField]
   private ParticleSystem mouthExplosion;
   [SerializeField]
   private SpriteRenderer headSprite;
   [SerializeField]
   private Sprite defaultFaceSprite;
   [SerializeField]
   private Sprite bloodyFaceSprite;

   public void HitCindy()
   {
      cindy.GetHitByPlant();
   }

   public void PlayParticles()
   {
      dirtParticles.Play();
   }

   public void Spawn()
   {
      SetAnimatorTrigger("Spawn");
      PlayParticles();
   }

   public void GrabCindy()
   {
      cindy.SetShadow(false);
      cindy.SetAnimatorTrigger("Flail");
      // Parenting to the tentacle makes Cindy follow its motion; this runs on every instance,
      // unlike ParentForShaking.
      cindy.transform.SetParent(grabbyTentacle);
      cindy.OverrideSortingGroup(1);
   }

   public void ReleaseCindy()
   {
      cindy.GetThrown();
   }

   public void RaiseCindy()
   {
      if (onlyOne)
      {
         cindy.GetLifted();
      }
   }

   public void ParentForShaking()
   {
      if (onlyOne)
      {
         cindy.transform.SetParent(grabbyTentacle);
      }
   }

   public void PlayRip()
   {
      if (onlyOne)
      {
         SFXManager.instance.PlayEnvironmentSFX("PlantRip",2);
      }
      
   }

   public void FullRip()
   {
      // bloodExplosion is optional and checked through Unity's null test; bodyPartStream and
      // bodyPart below are not checked and must be assigned.
      if (bloodExplosion)
      {
         bloodExplosion.Play();
      }
      if (onlyOne)
      {
         FindObjectOfType<Com.LuisPedroFonseca.ProCamera2D.ProCamera2DShake>().Shake(2);
         // Moves Cindy to the Schoolyard room at (0, 5).
         cindy.ChangeRoom(Room.Schoolyard,new Vector2(0, 5));
         SFXManager.instance.PlayEnvironmentSFX("Bang",6);
      }
      

      bodyPartStream.Play();
      bodyPart.enabled = true;
   }

   public void StartEat()
   {
      bodyPart.enabled = false;
      thrownBodyPart.enabled = true;
      bodyPartStream.Stop();
      thrownBodyPartStream.Play();
   }

   public void PlayEat()
   {
      SFXManager.instance.PlayEnvironmentSFX("PlantEat",3);
      mouthExplosion.Play();
      thrownBodyPartStream.Stop();
      thrownBodyPart.enabled = false;
   }

   public void SetDefaultFace()
   {
      headSprite.sprite = defaultFaceSprite;
   }
   
   public void SetBloodyFaceSprite()
   {
      headSprite.sprite = bloodyFaceSprite;

      if (onlyOne)
      {
         NPCManager.Instance.GetNPC("Emmy").SetPortraitIndex(12);
         // GameObject.Find needs an active object with exactly this name, or the call throws.
         GameObject.Find("BackWallSpatterSchoolyard").GetComponent<SpriteRenderer>().enabled = true;
      }
   }
}
