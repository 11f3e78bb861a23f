/*
 * Slides a notification panel up from y -50 to 149 over half a second, then slides it back down
 * two seconds later. A repeat call kills the running tween and timer and restarts from the bottom.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using DG.Tweening;

public class MonstermonUnlockedPanel : MonoBehaviour
{
    [SerializeField] RectTransform unlockPanel;

    public void PopOut(int monstermonIndex)
    {
        Debug.Log("pop out " + monstermonIndex);

        unlockPanel.DOKill();
        StopAllCoroutines();
        unlockPanel.anchoredPosition = new Vector2(144f, -50f);
        unlockPanel.DOAnchorPosY(149f, 0.5f);

        StartCoroutine(DelayMonstermonDrop());
    }

    IEnumerator DelayMonstermonDrop()
    {
        yield return new WaitForSeconds(2f);
        unlockPanel.DOAnchorPosY(-50f, 0.5f);

    }
}
