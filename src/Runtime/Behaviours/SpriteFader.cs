/*
 * Fades one sprite renderer in or out over 0.5 seconds, and resets it to opaque white on each
 * time-period change.
 */
using DG.Tweening;
using UnityEngine;

public class SpriteFader : MonoBehaviour
{
    [SerializeField]
    private SpriteRenderer myRenderer;

    [SerializeField]
    private VoidEventChannel timePeriodUpdated;

    private void OnEnable()
    {
        timePeriodUpdated.OnEventRaised += ResetFader;
    }
    private void OnDisable()
    {
        timePeriodUpdated.OnEventRaised -= ResetFader;
    }
    private void ResetFader()
    {
        myRenderer.DOKill();
        myRenderer.color = new Color(1, 1, 1, 1);
    }

    private void GetRenderer()
    {
        myRenderer = GetComponent<SpriteRenderer>();
    }
    public void FadeIn()
    {
        // Falls back to this object's SpriteRenderer when none was assigned.
        if (!myRenderer)
        {
            GetRenderer();
        }
        // Killing first lets a fade-in started mid fade-out continue from the current alpha
        // instead of competing tweens.
        myRenderer.DOKill();
        myRenderer.DOFade(1, .5f);
    }

    public void FadeOut()
    {
        if (!myRenderer)
        {
            GetRenderer();
        }
        myRenderer.DOKill();
        myRenderer.DOFade(0, .5f);
    }




}
