/*
 * Stages a spotlight scene. DarkenRoom fades a dark overlay in, and SetSpotlightTarget shows a
 * mask that follows a transform every frame. SetSpotlightLear shows a second, fixed mask.
 * EndSpotlight fades the overlay out, hides both masks and swaps the music. A time-period change
 * undoes all of it at once.
 */
using DG.Tweening;
using System.Collections;
using UnityEngine;

public class SpotlightBehavior : MonoBehaviour
{
    [SerializeField]
    private VoidEventChannel timePeriodUpdated;

    [SerializeField]
    private SpriteRenderer darkness;
    [SerializeField]
    private SpriteMask spotlight;

    [SerializeField]
    private SpriteMask learSpotlight;

    private Transform spotlightTarget;

    private void OnEnable()
    {
        timePeriodUpdated.OnEventRaised += ResetSpotlight;
    }
    private void OnDisable()
    {
        timePeriodUpdated.OnEventRaised -= ResetSpotlight;
    }
    private void ResetSpotlight()
    {
        darkness.DOKill();
        darkness.color = new Color(0, 0, 0, 0);
        darkness.enabled = false;
        spotlight.enabled = false;
        // A null target ends FollowTarget's loop; StopAllCoroutines also stops it and any pending
        // DelayMusic.
        spotlightTarget = null;
        StopAllCoroutines();
        learSpotlight.enabled = false;
    }

    public void DarkenRoom()
    {
        print("darkened");
        darkness.enabled = true;
        darkness.color = new Color(0, 0, 0, 0);
        darkness.DOFade(.85f, 1f);

    }

    public void SetSpotlightTarget(Transform target)
    {
        // The start sound plays only when no target is set, so moving the light from one NPC to
        // another is silent. Each call still starts another FollowTarget, and all of them follow
        // the same field.
        if (spotlightTarget == null)
        {
            SFXManager.instance.PlayEnvironmentSFX("SpotLightStart");
        }
        spotlight.enabled = true;
        spotlightTarget = target;
        StartCoroutine(FollowTarget());
    }

    public void SetSpotlightLear()
    {
        SFXManager.instance.PlayEnvironmentSFX("SpotLightStart");
        learSpotlight.enabled = true;
    }
    public void SetSpotlightTarget(string npcName)
    {
        SetSpotlightTarget(NPCManager.Instance.GetNPC(npcName).transform);
    }

    public void EndSpotlight()
    {
        StartCoroutine(DelayMusic());
        SFXManager.instance.PlayEnvironmentSFX("SpotLightStart");
        // The masks hide only when the 1-second fade completes, so the lit area stays visible
        // while the darkness lifts.
        darkness.DOFade(0, 1f).OnComplete(() => { spotlight.enabled = false; learSpotlight.enabled = false; });
    }
    private IEnumerator DelayMusic()
    {
        SFXManager.instance.FadeOutMusic(0.5f, "None");
        yield return new WaitForSeconds(0.5f);
        SFXManager.instance.PlayMusicTrack("KG3ThemeNew", 1, 1);

    }

    private IEnumerator FollowTarget()
    {
        while (spotlightTarget != null)
        {
            // The 0.07 offset puts the light a little above the target's pivot.
            spotlight.transform.position = spotlightTarget.position + new Vector3(0, 0.07f);
            yield return null;
        }
    }

}
