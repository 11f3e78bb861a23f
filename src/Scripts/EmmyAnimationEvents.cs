/*
 * Starts Emmy's water particle effect when the animation calls StartWater.
 */
using UnityEngine;

public class EmmyAnimationEvents : AnimationEvents
{

    [SerializeField] private ParticleSystem water;

    public void StartWater() {
        water.Play();
    }

}
