/*
 * Animates a beating heart, with the heartBeating flag gating each beat. StartHeart shows the
 * sprite and arms the beats, StopHeart stops the beats but leaves the sprite shown, and ResetHeart
 * hides the sprite and stops them.
 */
using UnityEngine;

public class HeartBeatAnimationEvent : MonoBehaviour
{
    [SerializeField] private ParticleSystem heartBeatParticles, heartLandExplosion;
    [SerializeField] private SpriteRenderer heartSprite;
    private bool heartBeating, muteHeart;

    public void ResetHeart() {
        heartSprite.enabled = false;
        heartBeating = false;
    }

    public void PlayHeartBeat() {
        // Beat events that arrive while the heart is stopped are ignored.
        if (heartBeating) {
            // Once MuteHeart is called, nothing in this class turns the sound back on. The
            // particles keep playing on each beat.
            if(!muteHeart) SFXManager.instance.PlayEnvironmentSFX("HeartBeat",3);
            heartBeatParticles.Play();
        }
    }

    public void StartHeart() {
        heartBeating = true;
        heartSprite.enabled = true;
    }

    public void StopHeart() {
        heartBeating = false;
    }

    public void PlayExplosion() {
        heartLandExplosion.Play();
    }

    public void MuteHeart() {
        muteHeart = true;
    }
}
