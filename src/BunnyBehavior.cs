/*
 * Drives a scripted rabbit through scene events, using DOTween moves, animator flags, sorting
 * order, camera targeting and Dialogue System Lua variables that record where it is. Each move
 * that the story must wait on calls AddWait first and RemoveWait later, either in a tween's
 * OnComplete or after coroutine delays that add up to the tween's length. ResetBunny runs on every
 * timePeriodUpdated event and puts a playground rabbit back under storedParent, at one of two
 * spots chosen by Env.RabbitInTree. AttackAustinCoroutine moves the rabbit under Austin's head
 * bone, and ShooBunny, KillAustin or KillAustinInactive later move it back under storedParent.
 */
using PixelCrushers.DialogueSystem;
using Com.LuisPedroFonseca.ProCamera2D;
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

public class BunnyBehavior : MonoBehaviour
{
    [SerializeField] private Animator animator;
    [SerializeField] private SpriteRenderer openTrap;
    [SerializeField] private SpriteRenderer closedTrap;
    [SerializeField] private Collider2D trapTrigger;
    [SerializeField] private EnvironmentDataController environmentDataController;
    [SerializeField] private ProCamera2D proCamera2D;
    [SerializeField] private ParticleSystem blood;
    [SerializeField] private SortingGroup sortingGroup;
    [SerializeField] private SpriteRenderer shadow;

    /// <summary>
    /// Gates both capturing storedParent in Start and all of ResetBunny except clearing IsMoving.
    /// </summary>
    [SerializeField] private bool onPlayground;
    [SerializeField] private bool secondBunny;

    /// <summary>
    /// Set only in Start, and only when onPlayground is true; otherwise it stays null, and the
    /// methods that restore it leave the rabbit at the scene root.
    /// </summary>
    private Transform storedParent;

    private void OnEnable()
    {
        // Subscribed in OnEnable and removed in OnDisable, so a disabled rabbit ignores
        // time-period changes.
        environmentDataController.timePeriodUpdated.OnEventRaised += ResetBunny;
    }

    private void OnDisable()
    {
        environmentDataController.timePeriodUpdated.OnEventRaised -= ResetBunny;
    }

    private void Start()
    {
        if (onPlayground)
        {
            storedParent = transform.parent;
        }
    }

    private void ResetBunny()
    {
        // Cleared for every rabbit, playground or not, so none keeps its walk animation after a
        // time-period change.
        animator.SetBool("IsMoving", false);

        if (onPlayground)
        {
            // If the event arrives before Start has captured the parent, the position is left as
            // is, but scale, rotation, trigger and sorting are still reset.
            if (storedParent != null)
            {
                transform.parent = storedParent;

                // MoveToTrap and MoveToCarrot set this variable false, so after either of them the
                // rabbit returns to the second spot.
                if (DialogueLua.GetVariable("Env.RabbitInTree").asBool)
                {
                    transform.localPosition = new Vector3(2.141f, -0.097f);
                } 
                else
                {
                    transform.localPosition = new Vector3(0f, 5f);
                }
            }

            // Undoes the horizontal flip applied by ShooNugget, ShooBunny and KillAustin, and any
            // rotation picked up while the rabbit was parented to the head bone.
            transform.localScale = new Vector3(1f, 1f, 1f);
            transform.rotation = Quaternion.identity;
            animator.SetTrigger("Idle");
            // The movement methods raise this to 0 once a move is under way, and this restores the
            // lower value.
            sortingGroup.sortingOrder = -7;
        }
    }


    void LeaveTree()
    {
        StartCoroutine(LeaveTreeCoroutine());
    }

    /// <summary>
    /// The two waits add up to 0.2 + 0.8 = 1 s, the tween's length, so IsMoving is cleared and the
    /// wait released just as the move ends.
    /// </summary>
    IEnumerator LeaveTreeCoroutine()
    {
        environmentDataController.AddWait();
        SFXManager.instance.PlayEnvironmentSFX("RabbitDeath");

        animator.SetBool("IsMoving", true);
        transform.DOMove(new Vector3(2.141f, -0.381f), 1f).SetEase(Ease.Linear);
        yield return new WaitForSeconds(0.2f);
        sortingGroup.sortingOrder = 0;
        yield return new WaitForSeconds(0.8f);
        animator.SetBool("IsMoving", false);
        environmentDataController.RemoveWait();
    }

    /// <summary>
    /// Flips the rabbit and walks it to local x = 3 over 2 s; the wait is released only in
    /// OnComplete, when the tween finishes.
    /// </summary>
    public void ShooNugget()
    {
        environmentDataController.AddWait();
        animator.SetBool("IsMoving", true);
        transform.localScale = new Vector3(-1f, 1f, 1f);
        transform.DOLocalMoveX(3f, 2f).SetEase(Ease.Linear).OnComplete(() =>
        {
            animator.SetBool("IsMoving", false);
            environmentDataController.RemoveWait();
        });
    }

    /// <summary>
    /// Unlike MoveToCarrot, the tween here only clears IsMoving. The wait taken below is released
    /// by WaitForTrapClose, about 3.25 s later.
    /// </summary>
    public void MoveToTrap()
    {
        proCamera2D.RemoveAllCameraTargets();
        proCamera2D.AddCameraTarget(transform);

        environmentDataController.AddWait();
        // Disabled before the move so the trap trigger can't start this sequence a second time.
        trapTrigger.enabled = false;
        animator.SetBool("IsMoving", true);
        sortingGroup.sortingOrder = 0;
        transform.DOMove(new Vector3(2.158f, -0.597f, 0f), 2f).SetEase(Ease.Linear).OnComplete(() =>
        {
            animator.SetBool("IsMoving", false);
        });

        // Its 2.25 s delay makes the trap close 0.25 s after the 2 s walk ends.
        StartCoroutine(WaitForTrapClose());
        // The Lua variables change at once, before the move finishes.
        DialogueLua.SetVariable("Env.RabbitInTree", false);
        DialogueLua.SetVariable("Env.RabbitAtCarrot", true);
    }

    public void MoveToCarrot()
    {
        proCamera2D.RemoveAllCameraTargets();
        proCamera2D.AddCameraTarget(transform);

        environmentDataController.AddWait();
        animator.SetBool("IsMoving", true);
        sortingGroup.sortingOrder = 0;
        transform.DOMove(new Vector3(2.158f, -0.597f, 0f), 2f).SetEase(Ease.Linear).OnComplete(() =>
        {
            animator.SetBool("IsMoving", false);
            environmentDataController.RemoveWait();
        });

        DialogueLua.SetVariable("Env.RabbitInTree", false);
        DialogueLua.SetVariable("Env.RabbitAtCarrot", true);
    }

    /// <summary>
    /// Swaps the open trap sprite and its first child's sprite for the closed one, then plays blood
    /// and sounds. The rabbit is teleported one frame later, and after a further second the wait
    /// taken by MoveToTrap is released and TrapStatus is set to 2.
    /// </summary>
    IEnumerator WaitForTrapClose()
    {
        yield return new WaitForSeconds(2.25f);
        blood.Play();
        openTrap.enabled = false;
        openTrap.transform.GetChild(0).GetComponent<SpriteRenderer>().enabled = false;
        closedTrap.enabled = true;
        SFXManager.instance.PlayEnvironmentSFX("TrapClose");
        SFXManager.instance.PlayEnvironmentSFX("RabbitDeath");

        yield return null;

        transform.position = new Vector3(10f, 0f, 0f);

        yield return new WaitForSeconds(1f);

        environmentDataController.RemoveWait();
        DialogueLua.SetVariable("TrapStatus", 2);
    }

    /// <summary>
    /// Reaches the same trap state as WaitForTrapClose at once, with no delay, sound, particles or
    /// wait, and puts the rabbit at (100, 0, 0) instead of (10, 0, 0).
    /// </summary>
    public void CatchRabbitInactive()
    {
        openTrap.enabled = false;
        openTrap.transform.GetChild(0).GetComponent<SpriteRenderer>().enabled = false;
        closedTrap.enabled = true;
        DialogueLua.SetVariable("TrapStatus", 2);
        transform.position = new Vector3(100f, 0f, 0f);
    }

    void HideRabbitTrap()
    {
        closedTrap.enabled = false;
    }

    /// <summary>
    /// The player is marked dead at once, before the coroutine's first 0.5 s delay.
    /// </summary>
    public void StartBunnyKillPlayer()
    {
        environmentDataController.SetPlayerState(PlayerState.Dead);
        StartCoroutine(KillPlayerCoroutine(false));
    }

    public void StartBunnyKillPlayerBathroom()
    {
        environmentDataController.SetPlayerState(PlayerState.Dead);
        StartCoroutine(JumpOutOfToilet());
    }

    void WalkBackAlcove()
    {
        NPCManager.Instance.GetPlayerController().ForceMove(new Vector2(0f, -0.1f), 0.5f);
    }

    /// <summary>
    /// After 0.5 s, points the camera at the rabbit and plays the splash, then moves the rabbit
    /// along two points over 0.5 s. When the path reports waypoint index 0, the two named masks are
    /// turned off. After the path's 0.5 s, it starts the kill with the 3 s hop.
    /// </summary>
    IEnumerator JumpOutOfToilet()
    {
        yield return new WaitForSeconds(0.5f);

        SFXManager.instance.PlayEnvironmentSFX("Splash", 0);
        SFXManager.instance.PlayEnvironmentSFX("RabbitDeath", 1);
        proCamera2D.RemoveAllCameraTargets();
        proCamera2D.AddCameraTarget(transform);
        GameObject.Find("ToiletSplash").GetComponent<ParticleSystem>().Play();

        Vector3[] path = new Vector3[2] { new Vector3(1.253f, 0.09f), new Vector3(1.258f, -0.407f) };

        animator.SetBool("IsMoving", true);
        transform.DOPath(path, 0.5f, PathType.Linear).SetEase(Ease.Linear).OnWaypointChange((int x) =>
        {
            if (x == 0)
            {
                GameObject.Find("ToiletBunnyMask").GetComponent<SpriteMask>().enabled = false;
                GameObject.Find("PlungerMask").GetComponent<SpriteMask>().enabled = false;
            }
        });

        yield return new WaitForSeconds(0.5f);

        StartCoroutine(KillPlayerCoroutine(true));
    }

    /// <summary>
    /// mult mirrors every x offset. For example, with the player at (1, 0) and the rabbit at x =
    /// 0.5, mult is -1: the hop ends at (0.75, -0.025), the spatter goes to (0.8, -0.03) and the
    /// bite lands at (0.923, 0.05).
    /// </summary>
    IEnumerator KillPlayerCoroutine(bool inBathroom)
    {
        int mult = 1;
        int hopDuration = 1;

        if (inBathroom)
        {
            hopDuration = 3;
        }

        yield return new WaitForSeconds(0.5f);

        GameObject spatter = GameObject.Find("RabbitMurderBloodSpatter");
        // Read once, so the hop and bite target where the player stood 0.5 s into the sequence.
        Vector3 playerPos = NPCManager.Instance.GetPlayerController().transform.position;

        if (transform.position.x < playerPos.x)
        {
            NPCManager.Instance.GetPlayerController().SetDirection(false);
            mult = -1;
            transform.localScale = new Vector3(-1f, 1f, 1f);
        }

        spatter.transform.position = playerPos + new Vector3(mult * 0.2f, -0.03f);

        NPCManager.Instance.GetPlayerController().SetAnimatorBool("IsMoving", false);
        NPCManager.Instance.GetPlayerController().SetAnimatorTrigger("Idle");

        animator.SetBool("IsMoving", true);
        transform.DOMove(playerPos + new Vector3(mult * 0.25f, -0.025f), hopDuration).SetEase(Ease.Linear);

        yield return new WaitForSeconds(0.2f);

        sortingGroup.sortingOrder = 0;

        // 0.2 + (hopDuration - 0.2) equals hopDuration, so IsMoving clears as the hop tween ends:
        // after 1 s normally, or 3 s in the bathroom.
        yield return new WaitForSeconds(hopDuration - 0.2f);

        animator.SetBool("IsMoving", false);

        yield return new WaitForSeconds(0.25f);

        // The shadow stays hidden from the bite until 0.2 s after StopLatch.
        shadow.enabled = false;
        animator.SetTrigger("Bite");
        SFXManager.instance.PlayEnvironmentSFX("RabbitDeath");
        transform.DOMove(playerPos + new Vector3(mult * 0.077f, 0.05f), 0.2f).SetEase(Ease.Linear);

        yield return new WaitForSeconds(0.2f);

        NPCManager.Instance.GetPlayerController().RabbitBite();
        SFXManager.instance.PlayEnvironmentSFX("RabbitBite", 1);
        SFXManager.instance.PlayEnvironmentSFX("GoreSplat1");
        spatter.GetComponent<SpriteRenderer>().DOFade(1f, 2f);

        yield return new WaitForSeconds(2.5f);

        SFXManager.instance.PlayEnvironmentSFX("GoreSplat2");
        animator.SetTrigger("StopLatch");
        // SetRelative turns the target into an offset from the current position: 0.05 × mult in x
        // and -0.05 in y.
        transform.DOMove(new Vector3(mult * 0.05f, -0.05f), 0.2f).SetEase(Ease.Linear).SetRelative(true);

        yield return new WaitForSeconds(0.2f);

        shadow.enabled = true;
    }

    void MoveToAustin()
    {
        StartCoroutine(MoveToAustinCoroutine());
        animator.SetBool("IsMoving", true);
    }

    /// <summary>
    /// Uses the same 0.2 + 0.8 = 1 s timing as LeaveTreeCoroutine. The target is Austin's position
    /// when the coroutine starts, offset 0.25 to the right.
    /// </summary>
    IEnumerator MoveToAustinCoroutine()
    {
        environmentDataController.AddWait();
        NPCBehavior austin = NPCManager.Instance.GetNPC("Austin");
        animator.SetBool("IsMoving", true);
        transform.DOMove(austin.transform.position + new Vector3(0.25f, -0.025f), 1f).SetEase(Ease.Linear);
        yield return new WaitForSeconds(0.2f);
        sortingGroup.sortingOrder = 0;
        yield return new WaitForSeconds(0.8f);
        animator.SetBool("IsMoving", false);
        environmentDataController.RemoveWait();
    }

    void AttackAustin()
    {
        StartCoroutine(AttackAustinCoroutine());
    }

    /// <summary>
    /// The wait and camera lock are held for 0.2 + 1 = 1.2 s.
    /// </summary>
    IEnumerator AttackAustinCoroutine()
    {
        environmentDataController.AddWait();
        NPCBehavior austin = NPCManager.Instance.GetNPC("Austin");
        austin.DelayStartInteract(2f, "OffMe");

        NPCManager.Instance.GetNPC("Austin").SetCameraToSelf();
        NPCManager.Instance.SetLockCamera(true);

        shadow.enabled = false;
        animator.SetTrigger("Bite");
        SFXManager.instance.PlayEnvironmentSFX("RabbitDeath");
        transform.DOMove(austin.transform.position + new Vector3(0.077f, 0.05f), 0.2f).SetEase(Ease.Linear);

        yield return new WaitForSeconds(0.2f);

        SFXManager.instance.PlayEnvironmentSFX("RabbitBite", 1);
        SFXManager.instance.PlayEnvironmentSFX("GoreSplat1");
        austin.SetAnimatorTrigger("FallDown");
        austin.SetPortraitIndex(2);
        // After reparenting, localPosition is relative to the head bone, so the rabbit follows
        // Austin's head through the FallDown animation.
        transform.parent = austin.transform.Find("PlayerRoot/headBone/head");
        transform.localPosition = new Vector3(0.067f, -0.074f);

        yield return new WaitForSeconds(1f);

        environmentDataController.RemoveWait();
        NPCManager.Instance.SetLockCamera(false);
    }

    /// <summary>
    /// Setting the parent keeps the world position, so the local x read next is relative to
    /// storedParent. Only y is snapped, and the rabbit then walks to local x = 3 over 2 s.
    /// </summary>
    void ShooBunny()
    {
        transform.localScale = new Vector3(-1f, 1f, 1f);
        transform.parent = storedParent;
        transform.localPosition = new Vector2(transform.localPosition.x, -0.206f);
        animator.SetTrigger("StopLatch");

        shadow.enabled = true;

        animator.SetBool("IsMoving", true);
        SFXManager.instance.PlayEnvironmentSFX("RabbitDeath");
        transform.DOLocalMoveX(3f, 2f).SetEase(Ease.Linear).OnComplete(() =>
        {
            animator.SetBool("IsMoving", false);
        });
        transform.rotation = Quaternion.identity;

        NPCManager.Instance.GetNPC("Austin").DelayStartInteract(1f, "Phew");
        NPCManager.Instance.GetNPC("Austin").SetLockDirection(false);
    }

    /// <summary>
    /// Same return to storedParent as ShooBunny, but no tween callback clears IsMoving and Austin
    /// gets no calls.
    /// </summary>
    void KillAustin()
    {
        SFXManager.instance.PlayEnvironmentSFX("GoreSplat2");

        transform.localScale = new Vector3(-1f, 1f, 1f);
        transform.parent = storedParent;
        transform.localPosition = new Vector2(transform.localPosition.x, -0.206f);
        animator.SetTrigger("StopLatch");

        shadow.enabled = true;

        animator.SetBool("IsMoving", true);
        transform.DOLocalMoveX(3f, 2f).SetEase(Ease.Linear);
        transform.rotation = Quaternion.identity;
    }

    /// <summary>
    /// Jumps straight to the end point of KillAustin's walk without a tween, and leaves IsMoving
    /// set.
    /// </summary>
    public void KillAustinInactive()
    {
        transform.localScale = new Vector3(-1f, 1f, 1f);
        transform.parent = storedParent;
        animator.SetBool("IsMoving", true);
        transform.localPosition = new Vector3(3f, 1f, 1f);
        transform.rotation = Quaternion.identity;
    }

    /// <summary>
    /// Moves the rabbit to local y = -1.5 over 2 s; the completion callback releases the wait but
    /// leaves IsMoving set.
    /// </summary>
    void LeaveCave()
    {
        animator.SetBool("IsMoving", true);
        environmentDataController.AddWait();
        SFXManager.instance.PlayEnvironmentSFX("RabbitDeath");
        transform.DOLocalMoveY(-1.5f, 2f).SetEase(Ease.Linear).OnComplete(() =>
        {
            environmentDataController.RemoveWait();
        });
    }
}
