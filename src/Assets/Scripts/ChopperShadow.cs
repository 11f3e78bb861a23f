/*
 * Makes a shadow sprite track a chopper every frame. StartFollow starts a coroutine that copies
 * the chopper's x position and sizes and fades the shadow by the chopper's height. Once the shadow
 * passes left of -1.5, the coroutine switches on mask clipping. ResetChopperShadow ends the loop
 * and parks the shadow out of view.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class ChopperShadow : MonoBehaviour
{
    private bool following;

    [SerializeField] private SpriteRenderer shadowSprite;
    [SerializeField] private Transform chopper;
    [SerializeField] private VoidEventChannel timePeriodUpdated;

    private bool turnOnMask;

    public void ResetChopperShadow()
    {
        following = false;
        // Parked at y 100 until the next follow starts.
        transform.position = new Vector3(0, 100, 0);
        shadowSprite.maskInteraction = SpriteMaskInteraction.None;
        turnOnMask = false;
    }

    public void StartFollow()
    {
        StartCoroutine(StartChopperFollow());
    }

    private IEnumerator StartChopperFollow()
    {
        following = true;
        float scale = 3.0f;
        float opacity = 0.4f;
        while(following)
        {
            transform.localPosition = new Vector3(chopper.localPosition.x - 0.2f, -0.65f);
            // Height maps linearly. A chopper at y -0.4 gives scale 2 and opacity 0.6, and one at
            // y 2.0 gives scale 3 and opacity 0.4, so a higher chopper casts a larger, fainter
            // shadow.
            scale = (chopper.localPosition.y + 0.4f) / 2.4f + 2f;
            opacity = (0.6f - ((chopper.localPosition.y + 0.4f) / 2.4f) * 0.2f);
            transform.localScale = new Vector3(scale, scale, 1);
            shadowSprite.color = new Color(1, 1, 1, opacity);

            // The mask is turned on only once and stays on until ResetChopperShadow clears it.
            if(!turnOnMask && transform.localPosition.x < -1.5f)
            {
                turnOnMask = true;
                shadowSprite.maskInteraction = SpriteMaskInteraction.VisibleOutsideMask;
            }
            
            yield return null;
        }
    }

}
