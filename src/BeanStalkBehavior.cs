/*
 * Plays a beanstalk growth effect. StartShake takes the environment wait, rumbles the camera and
 * starts a coroutine. The coroutine swaps the parent's sprite, raises a mask, shakes again on
 * impact and releases the wait about 5 s after the start. If the EmmySchoolyard quest state is
 * Failure, it then fires the teacher's dialogue and walks Emmy to (-0.25, 0).
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using PixelCrushers.DialogueSystem;
using UnityEngine;

public class BeanStalkBehavior : MonoBehaviour
{
    [SerializeField] private Com.LuisPedroFonseca.ProCamera2D.ProCamera2DShake shake;
    [SerializeField] private EnvironmentDataController environmentDataController;
    [SerializeField] private SpriteRenderer beanStalkSprite;
    [SerializeField] private Transform beanStalkMask;

    [SerializeField] private ParticleSystem beanstalkParticles;
    [SerializeField] private ParticleSystem roofParticles;

    private void StartShake()
    {
        environmentDataController.AddWait();
        shake.Shake(1);
        SFXManager.instance.PlayEnvironmentSFX("Rumble",4);
        StartCoroutine(BeanStalkCoroutine());
    }

    private IEnumerator BeanStalkCoroutine()
    {
        yield return new WaitForSeconds(2f);
        // The parent must have an InteractableObjectBehavior component, or this line throws.
        transform.parent.GetComponent<InteractableObjectBehavior>().SetSprite(1);
        beanstalkParticles.Play();
        SFXManager.instance.PlayEnvironmentSFX("Bang",3);
        beanStalkMask.transform.position = new Vector3(-0.765f,0.93f);
        beanStalkSprite.enabled = true;
        // The mask rises 1.77 units (from y 0.93 to 2.7) in 2 s, matching the next wait, so the
        // thud and roof particles land as the rise ends.
        beanStalkMask.DOMoveY(2.7f,2f);
        yield return new WaitForSeconds(2f);
        SFXManager.instance.PlayEnvironmentSFX("Thud",2);
        roofParticles.Play();
        shake.Shake(0);
        yield return new WaitForSeconds(1f);
        // The wait is released before the quest check, so the Emmy follow-up runs only after the
        // hold ends.
        environmentDataController.RemoveWait();
        if (QuestLog.GetQuestState("EmmySchoolyard") == QuestState.Failure)
        {
            NPCManager.Instance.GetNPC("Teacher").FireDialogue("StartEmmyJack");
            NPCManager.Instance.GetNPC("Emmy").UpdateNPCStatus("AdmireBeanstalk");
            NPCManager.Instance.GetNPC("Emmy").SetLockDirection(false);
            NPCManager.Instance.GetNPC("Emmy").WalkStraightLine(new Vector2(-0.25f,-0.00f),0,null,true);
        }
    }
}
