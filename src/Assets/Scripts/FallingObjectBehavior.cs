/*
 * Drops an object onto the player. It appears 2.5 units above the player, falls to the player's
 * height in 0.5 s, then plays its sound, blood burst and puddle.
 */
using UnityEngine;
using DG.Tweening;

public class FallingObjectBehavior : MonoBehaviour
{
    [SerializeField] private SpriteRenderer bloodPuddle;
    [SerializeField] private ParticleSystem bloodExplosion;
    private SpriteMask playerMask;

    [SerializeField] private string sfxName;
    [SerializeField] private string deathVarName;

    public void DropOnPlayer()
    {
        Vector2 playerPosition = FindObjectOfType<PlayerController>().transform.position;

        FindObjectOfType<PlayerController>().SetMaskInteraction(true);
        transform.position = playerPosition + new Vector2(0, 2.5f);
        bloodPuddle.enabled = false;
        // The fall takes 0.5 s of this 2.5 s delay, so death comes 2 s after the splash.
        FindObjectOfType<PlayerController>().DelayCallDeath(2.5f, deathVarName);

        transform.DOLocalMoveY(playerPosition.y, 0.5f).SetEase(Ease.Linear).OnComplete(() =>
        {
            SFXManager.instance.PlayEnvironmentSFX(sfxName);
            bloodExplosion.Play();
            bloodPuddle.enabled = true;
        });
    }
}
