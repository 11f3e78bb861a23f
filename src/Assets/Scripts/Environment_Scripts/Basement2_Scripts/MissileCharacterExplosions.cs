/*
 * Plays a scripted explosion that flings child 2D bodies from mapped start points, shows a crater,
 * hides the player and schedules the player's death; a time-period event undoes it. Awake caches
 * the particle systems and Rigidbody2D components on this object and its children. Explode plays
 * every cached system and launches each body through ApplyPhysics. ResetExplosion listens to
 * timePeriodUpdated while enabled and stops, clears and parks everything, but only after an
 * explosion has set activated.
 */
using System.Collections.Generic;
using DG.Tweening;
using Sirenix.OdinInspector;
using UnityEngine;
using static PixelCrushers.DialogueSystem.Tools;

public class MissileCharacterExplosions : SerializedMonoBehaviour
{
    [SerializeField]
    private VoidEventChannel timePeriodUpdated;
    
    /// <summary>
    /// Keyed by each body's own transform, because ApplyPhysics looks up body.transform. Every
    /// cached Rigidbody2D needs an entry, or the Dictionary indexer throws KeyNotFoundException.
    /// </summary>
    [SerializeField]
    private Dictionary<Transform, Transform> startPoints;
    /// <summary>
    /// Starts true, so the first time-period event also hides the crater and parks the bodies.
    /// </summary>
    private bool activated = true;
    private ParticleSystem[] allSystems;
    private Rigidbody2D[] allBodies;
    [SerializeField]
    private SpriteRenderer crater;

    private void OnEnable()
    {
        timePeriodUpdated.OnEventRaised += ResetExplosion;
    }

    private void OnDisable()
    {
        timePeriodUpdated.OnEventRaised -= ResetExplosion;
    }

    void ResetExplosion()
    {
        // Skips repeat resets, so later events do nothing until Explode runs again.
        if (activated == false)
        {
            return;
        }
        
        crater.enabled = false;
        activated = false;
        foreach (ParticleSystem ps in allSystems)
        {
            ps.Stop();
            ps.Clear();
        }
        
        foreach (Rigidbody2D rb in allBodies)
        {
            rb.simulated = false;
            // With simulation off, the body stays parked at (0,-10) until ApplyPhysics moves it
            // back.
            rb.transform.position = new Vector3(0,-10);
        }
    }

    private void Awake()
    {
        allSystems = GetComponentsInChildren<ParticleSystem>();
        allBodies = GetComponentsInChildren<Rigidbody2D>();
    }

    public void Explode()
    {
        activated = true;
        crater.enabled = true;
        SFXManager.instance.PlayEnvironmentSFX("CannonExplosion");
        NPCManager.Instance.GetNPC("Lily").OverrideSortingGroup(-20);
        NPCManager.Instance.GetNPC("Nugget").OverrideSortingGroup(-20);
        NPCManager.Instance.GetPlayerController().SetPlayerAsCameraTarget();
        NPCManager.Instance.GetPlayerController().SetPlayerSpritesEnabled(false);
        
        foreach (ParticleSystem ps in allSystems)
        {
            ps.Play();
        }
        
        foreach (Rigidbody2D rb in allBodies)
        {
            ApplyPhysics(rb);
        }

        FindAnyObjectByType<CreatureManager>().bunny.SetPosition(new Vector3(0,20));
        
        SFXManager.instance.DelayEnvironmentSFX("GoreSplat2",0.5f);
        NPCManager.Instance.GetPlayerController().DelayCallDeath(2f,"GuppyMissile");
    }

    private void ApplyPhysics(Rigidbody2D body)
    {
        body.transform.position = startPoints[body.transform].position;
        body.simulated = true;
        // The x speed lies between -2 and 0. The y overload takes ints, so y is 2, 3 or 4 (max
        // exclusive).
        body.velocity = new Vector2(Random.Range(0f,-2f),Random.Range(2,5));
        body.angularVelocity = Random.Range(-5, -20);
    }
}
