using DG.Tweening;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

// A full-screen colour flash over the game.
public class ScreenFlare : MonoBehaviour
{
    [SerializeField] private Image flare;

    // Flashes up to full colour, then fades out over the same time.
    public void StartScreenFlare(Color color, float duration)
    {
        // Stopping the pending clear coroutine and live tweens keeps an earlier flare from fading
        // or clearing over this one.
        StopAllCoroutines();
        flare.DOKill();
        flare.color = color;
        flare.DOFade(1, duration / 2).OnComplete(() => flare.DOFade(0, duration / 2));
    }

    // Fades up to full colour and holds it, then clears at once.
    public void StartScreenFlareNoFade(Color color, float duration, float hold)
    {
        StopAllCoroutines();
        flare.DOKill();
        flare.color = color;
        flare.DOFade(1, duration);
        // Clears abruptly after fade-in plus hold. For example, 0.5 and 1 clear it at 1.5 s.
        StartCoroutine(ClearFlare(duration + hold));
    }

    public void ToiletScreenFlare()
    {
        // Alpha starts at 0 so the orange fades in over 0.5 s, then out over 0.5 s.
        StartScreenFlare(new Color(1f, 0.5f, 0f, 0f), 1f);
    }

    IEnumerator ClearFlare(float delay)
    {
        yield return new WaitForSeconds(delay);
        flare.DOKill();
        flare.color = Color.clear;
    }
}
