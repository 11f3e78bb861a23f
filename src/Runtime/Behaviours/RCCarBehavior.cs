/*
 * Runs a remote-control car the player can steer. ActivateCar turns on physics, colliders and the
 * selector, and points the camera at the car. SetInputDirection stores the steering, and
 * FixedUpdate turns it into a constant-speed velocity while the car is on. SlideOffButton tweens
 * the car to a fixed spot, then hides it and makes the "RCCarUsed" object interactable. Each
 * time-period change calls ResetCar, which puts all of this back. At the end time, unless
 * "NuggetRecess" has succeeded, ResetCar also disables the start triggers and parks the car out of
 * the way.
 */
using DG.Tweening;
using PixelCrushers.DialogueSystem;
using UnityEngine;

public class RCCarBehavior : MonoBehaviour
{
    [SerializeField]
    private EnvironmentDataController environmentDataController;
    [SerializeField]
    private VoidEventChannel timePeriodUpdated;

    [SerializeField]
    private float moveSpeed;

    private Vector2 inputDirection;
    [SerializeField]
    private SpriteRenderer spriteRenderer;
    [SerializeField]
    private Rigidbody2D myRigidbody2D;
    private bool carOn;
    [SerializeField]
    private ProximitySelector selector;
    [SerializeField]
    private BoxCollider2D box;
    [SerializeField]
    private CapsuleCollider2D capsule;


    private void OnEnable()
    {
        timePeriodUpdated.OnEventRaised += ResetCar;
    }
    private void OnDisable()
    {
        timePeriodUpdated.OnEventRaised -= ResetCar;
    }
    private void ResetCar()
    {
        myRigidbody2D.simulated = false;
        spriteRenderer.flipX = false;
        // Kills a running slide tween so its completion cannot hide the car or re-enable
        // "RCCarUsed" after the reset.
        transform.DOKill();
        DeactivateCar();
        spriteRenderer.enabled = true;
        transform.localPosition = new Vector3(-2.361f, -1.02f);
        GameObject.Find("CarStartTrigger").GetComponent<BoxCollider2D>().enabled = true;
        GameObject.Find("RCCarBase").GetComponent<BoxCollider2D>().enabled = true;
        GameObject.Find("RCCarUsed").GetComponent<InteractableObjectBehavior>().SetInteractableObject(false);
        // Runs after the default setup, so in this case it overrides the triggers and position
        // that were just set above.
        if (environmentDataController.GetCurrentTime() == TimePeriod.EndTime && QuestLog.GetQuestState("NuggetRecess") != QuestState.Success)
        {
            GameObject.Find("CarStartTrigger").GetComponent<BoxCollider2D>().enabled = false;
            GameObject.Find("RCCarBase").GetComponent<BoxCollider2D>().enabled = false;
            transform.localPosition = new Vector3(0, 5f, 0);
        }
    }
    private void FixedUpdate()
    {
        // Normalizing keeps the speed at moveSpeed for diagonals: input (1,1) becomes about
        // (0.71,0.71) times moveSpeed rather than 1.41 times. Zero input stays zero, so the car
        // stops.
        if (carOn)
            myRigidbody2D.velocity = inputDirection.normalized * moveSpeed;
        else
            myRigidbody2D.velocity = Vector2.zero;
    }
    public void SetInputDirection(Vector2 direction)
    {
        inputDirection = direction;
        // Only a nonzero horizontal component changes facing, so purely vertical input keeps the
        // last flip.
        if (direction.x != 0)
            SetDirection(direction.x < 0);
    }
    private void SetDirection(bool faceLeft)
    {
        spriteRenderer.flipX = faceLeft;
    }

    public void ActivateCar()
    {
        carOn = true;
        selector.enabled = true;
        myRigidbody2D.simulated = true;
        NPCManager.Instance.SetCameraToTransform(transform);
        box.enabled = true;
        capsule.enabled = true;
    }

    public void DeactivateCar()
    {
        myRigidbody2D.simulated = false;
        selector.enabled = false;
        box.enabled = false;
        capsule.enabled = false;
        carOn = false;
    }

    public void SlideOffButton()
    {
        spriteRenderer.flipX = false;
        transform.DOLocalMove(new Vector3(2.376f, -.247f), 2).SetEase(Ease.Linear).OnComplete(()=> {
            spriteRenderer.enabled = false;
            GameObject.Find("RCCarUsed").GetComponent<InteractableObjectBehavior>().SetInteractableObject(true);
        });
    }

    public ProximitySelector CarSelector()
    {
        return selector;
    }
}
