/*
 * When DropTheHouse is called, shows the hidden torso sprites and the blood splatter and plays the
 * death particles.
 */
using UnityEngine;

public class DollHouseDropBehavior : MonoBehaviour
{
    [SerializeField] private SpriteRenderer[] torsoSprites;
    [SerializeField] private ParticleSystem deathParticles;
    [SerializeField] private SpriteRenderer bloodsplatter;

    public void DropTheHouse()
    {
        foreach(SpriteRenderer torso in torsoSprites)
        {
            torso.enabled = true;
        }
        deathParticles.Play();
        bloodsplatter.enabled = true;
    }
}
