/*
 * Marks one monstermon index unlocked in EnvironmentManager, then plays a get-item sound and
 * raises the child by offset, holds it and lowers it back.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using PixelCrushers;
using PixelCrushers.DialogueSystem;
using UnityEngine;

public class MonstermonPopOut : MonoBehaviour
{
    [SerializeField]
    private float offset;
    [SerializeField]
    private Transform myChild;
    [SerializeField]
    private int unlockedMonstermon;

    public void CallPopOut()
    {
        EnvironmentManager.Instance.SetUnlockedMonstermon(unlockedMonstermon, true);
        StartCoroutine(PopOutRoutine());
    }

    IEnumerator PopOutRoutine()
    {
        SFXManager.instance.PlayGetItem();
        // The 0.5 s tween runs inside the 2 s wait, so the child rests at the top for about 1.5 s.
        // A second call overlaps a running routine.
        myChild.DOLocalMoveY(offset, 0.5f);
        yield return new WaitForSeconds(2);
        myChild.DOLocalMoveY(0, 0.5f);
    }
}
