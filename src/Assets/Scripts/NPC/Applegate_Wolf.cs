/*
 * Applegate's axe-death scene. Three steps move him along y = -0.018 to x = -0.2, -0.1 and 0, each
 * with the same extra arguments and no callback. HeadSplit then swaps in the split head, shows the
 * axe and plays both blood particle systems.
 */
using UnityEngine;

public class Applegate_Wolf : NPCBehavior
{
    [SerializeField] private Sprite headSplit;
    [SerializeField] private SpriteRenderer axeSprite;
    [SerializeField] private ParticleSystem bloodStream;
    [SerializeField] private ParticleSystem bloodExplosion;

    /// <summary>
    /// Left empty so that the base head-sprite update does nothing here, and the head set by
    /// OverrideHeadSprite stays.
    /// </summary>
    public override void UpdateHeadSprite()
    {

    }

    private void Red1()
    {
        WalkStraightLine(new Vector2(-0.2f, -0.018f), 1f, null, true);
    }

    private void Red2()
    {
        WalkStraightLine(new Vector2(-0.1f, -0.018f), 1f, null, true);
    }

    private void Red3()
    {
        WalkStraightLine(new Vector2(0f, -0.018f), 1f, null, true);
    }

    public void HeadSplit()
    {
        SetAnimatorTrigger("Axed");
        OverrideHeadSprite(headSplit);
        axeSprite.enabled = true;
        bloodExplosion.Play();
        bloodStream.Play();
    }
}
