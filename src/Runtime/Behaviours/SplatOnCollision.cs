/*
 * Each 2D collision plays "GoreSplat1" or "GoreSplat2", since integer Random.Range excludes 3.
 */
using UnityEngine;

public class SplatOnCollision : MonoBehaviour
{
    private void OnCollisionEnter2D(Collision2D collision)
    {
        SFXManager.instance.PlayEnvironmentSFX("GoreSplat" + Random.Range(1, 3));
    }
}
