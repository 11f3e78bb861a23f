/*
 * Drives Cindy's dirt-kicking and spitting. Each Kick clears one garden plot in order and flips
 * the dirt spray after the second kick. Spit starts the count again.
 */
using UnityEngine;

public class CindyAnimationEvents : AnimationEvents
{

    [SerializeField] private InteractableObjectBehavior[] garden;
    [SerializeField] private ParticleSystem dirtParticles;
    private int dirtKicks;
    [SerializeField] private Sprite spitHead;
    [SerializeField] private ParticleSystem spitParticle;

    public override void Kick() {
        dirtParticles.Play();
        SFXManager.instance.PlayEnvironmentSFX("Sand");

        // The count keeps going past the garden's length, so extra kicks only play effects. For
        // example, with three plots, kicks 0 to 2 clear plots 0 to 2, and kick 3 clears nothing.
        if (dirtKicks < garden.Length ) {
            garden[dirtKicks].SetSprite(0);
        }

        // Kicks 0 and 1 spray at the -21 angle, and kick 2 onward sprays at -159.
        if (dirtKicks >= 2) {
            dirtParticles.transform.eulerAngles = new Vector3(-159, -90, 90);
        }
        else {
            dirtParticles.transform.eulerAngles = new Vector3(-21, -90, 90);
        }

        dirtKicks++;
    }

    public void Spit() {
        spitParticle.Play();
        GetComponentInParent<NPCBehavior>().SetHeadSprite(spitHead);
        // Resetting here means the next round of kicks starts again at the first plot and the
        // first angle.
        dirtKicks = 0;
        SFXManager.instance.PlayEnvironmentSFX("Spit");
    }

    public void StopSpit() {
        GetComponentInParent<NPCBehavior>().SetPortraitIndex(0);
    }

}
