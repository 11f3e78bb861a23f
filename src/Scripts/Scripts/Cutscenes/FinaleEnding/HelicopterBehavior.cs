/*
 * Animates the helicopter through a sequence of DOTween moves: GoToHoverPosition, then Land, then
 * TakeOff, with Explode as a separate ending. ResetChopper runs whenever timePeriodUpdated is
 * raised while the helicopter is enabled. It kills tweens on the body and the blades, undoes the
 * red blade tint, parks the craft at (3.8, 2), resets the shadow, clears explosions, stops the
 * sound loop and closes the door.
 */
using UnityEngine;
using DG.Tweening;

public class HelicopterBehavior : MonoBehaviour
{
    [SerializeField] private EnvironmentDataController environmentDataController;
    [SerializeField] private Sprite doorClosed;
    [SerializeField] private Sprite doorOpen;
    [SerializeField] private VoidEventChannel timePeriodUpdated;
    [SerializeField] private ParticleSystem[] explosions;
    [SerializeField] private ChopperShadow shadow;
    [SerializeField] private Animator animator;
    [SerializeField] private SpriteRenderer blades;

    private void OnEnable()
    {
        timePeriodUpdated.OnEventRaised += ResetChopper;
    }

    private void OnDisable()
    {
        timePeriodUpdated.OnEventRaised -= ResetChopper;
    }

    private void ResetChopper()
    {
        transform.DOKill();
        blades.DOKill();
        blades.color = Color.white;
        transform.localPosition = new Vector3(3.8f, 2f, 0);
        shadow.ResetChopperShadow();
        animator.SetTrigger("Bob");
        // Clear removes particles already emitted by each explosion effect.
        for (int i = 0; i < explosions.Length; i++) {
            explosions[i].Clear();
        }
        SFXManager.instance.StopLoop();
        GetComponent<SpriteRenderer>().sprite = doorClosed;
    }

    public void Explode()
    {
        shadow.ResetChopperShadow();
        FindObjectOfType<ScreenFlare>().ToiletScreenFlare();
        SFXManager.instance.StopLoop();
        SFXManager.instance.PlayEnvironmentSFX("HelicopterExplosion");
        // Moves the camera off the helicopter onto Felix before the craft snaps back to its parked
        // start point below.
        NPCManager.Instance.RemoveCameraTarget(transform);
        NPCManager.Instance.SetCameraToNPC("Felix"); 
        NPCManager.Instance.ShakeCamera(2);
        for (int i = 0; i < explosions.Length; i++)
        {
            explosions[i].Play();
        }
        transform.localPosition = new Vector3(3.8f, 2f, 0);
    }

    public void GoToHoverPosition()
    {
        animator.SetTrigger("Forward");
        shadow.StartFollow();
        // Linear over 3 s, returning to the Bob animation on arrival.
        transform.DOLocalMove(new Vector3(-0.1f, 0.6f), 3f).SetEase(Ease.Linear).OnComplete(() => {
            animator.SetTrigger("Bob");
        });
    }

    public void Land()
    {
        // A 2 s descent that uses DOTween's default ease. The door opens and its mask turns on
        // only after touchdown.
        transform.DOLocalMove(new Vector3(-0.1f, -0.4f, 0f), 2f).OnComplete(() => {
            animator.SetTrigger("Idle");
            GetComponent<SpriteRenderer>().sprite = doorOpen;
            GameObject.Find("HelicopterDoorMask").GetComponent<SpriteMask>().enabled = true;
            SFXManager.instance.PlayEnvironmentSFX("HelicopterDoorOpen");
        });
    }

    public void TakeOff()
    {
        // The wait is held through the whole chained flight and released in the innermost
        // callback. The legs are: rise 2 s, forward to x -1.8 over 4 s, drift to -1.9 over 2 s
        // while the blades redden over 2 s, then out to -3.5 over 3.5 s, 11.5 s in total.
        environmentDataController.AddWait();
        GetComponent<SpriteRenderer>().sprite = doorClosed;
        SFXManager.instance.PlayEnvironmentSFX("HelicopterDoorOpen");
        GameObject.Find("HelicopterDoorMask").GetComponent<SpriteMask>().enabled = false;
        animator.SetTrigger("Bob");
        transform.DOLocalMove(new Vector2(-0.1f, 0f), 2f).SetEase(Ease.Linear).OnComplete(() => { 
            animator.SetTrigger("Forward");
            transform.DOLocalMoveX(-1.8f, 4f).SetEase(Ease.Linear).OnComplete(() => {
                
                blades.DOColor(Color.red, 2f);
                animator.SetTrigger("Back");
                transform.DOLocalMoveX(-1.9f, 2f).SetEase(Ease.Linear).OnComplete(() => {
                    transform.DOLocalMoveX(-3.5f, 3.5f).SetEase(Ease.Linear).OnComplete(() => {
                        SFXManager.instance.FadeOutLoop(2f);
                        // When entry 3 of the FelixStudyHall quest is in the Failure state, Monty
                        // climbs to the roof before the wait is released.
                        if (PixelCrushers.DialogueSystem.QuestLog.GetQuestEntryState("FelixStudyHall", 3) == PixelCrushers.DialogueSystem.QuestState.Failure)
                        {
                            FindAnyObjectByType<Monty>().ClimbLadderRoof();
                        }
                        environmentDataController.RemoveWait();
                    });
                });
            });
        });
    }
}
