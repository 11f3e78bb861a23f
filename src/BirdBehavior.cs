/*
 * Runs a scripted bird that perches in the playground and, driven by quest states and
 * dialogue-triggered calls, flies to characters or the player, carries them and drops or releases
 * them. Two sprite roots share the work: birdStationary is shown while perched and birdFlying
 * during flights, and whichever is unused is parked at y 20. Scripted flights bracket their timing
 * with AddWait/RemoveWait on the environment controller. ResetBird runs on each time-period event,
 * cancels any flight in progress, restores the perch, picks cured or goo sprites, and may queue a
 * start-of-room pickup. Path flights reuse the nuggetPath spline by parenting birdFlying to it.
 */
using System.Collections;
using UnityEngine;
using DG.Tweening;
using Dreamteck.Splines;
using PixelCrushers.DialogueSystem;


public class BirdBehavior : MonoBehaviour
{
    [SerializeField] EnvironmentDataController environmentDataController;
    [SerializeField] VoidEventChannel timePeriodUpdated;
    [SerializeField] Transform birdStationary;
    [SerializeField] Transform birdFlying;
    [SerializeField] ParticleSystem birdSplatParticles;
    [SerializeField] SpriteRenderer birdBloodSplatter;
    [SerializeField] CharacterExplosion cindyExplosion;
    [SerializeField] SplinePositioner nuggetPath;
    [SerializeField] Animator birdAnimator;
    [SerializeField] Transform shadow;

    [SerializeField] SpriteRenderer curedGlowStationary, curedGlowFlying;

    [SerializeField] Sprite curedHead, gooHead, curedBody, gooBody;
    [SerializeField] SpriteRenderer birdHeadStationaryRenderer, birdHeadFlyingRenderer, birdBodyRenderer;
    /// <summary>
    /// True while the stationary sprite is the one in view; Unperch and RePerch keep it in step
    /// with which sprite is parked.
    /// </summary>
    bool perched = true;
    Vector3 birdStationaryStartPoint = new Vector3(-0.822f, 0.329f);
    /// <summary>
    /// Captured in Start so ReturnToPerchNugget can tween the shadow back after flights have moved
    /// it.
    /// </summary>
    Vector3 shadowStartPoint;

    void OnEnable()
    {
        // Subscribed and unsubscribed in matching enable/disable calls so a disabled bird never
        // handles a time-period event.
        timePeriodUpdated.OnEventRaised += ResetBird;
    }

    void OnDisable()
    {
        timePeriodUpdated.OnEventRaised -= ResetBird;
    }

    private void Start()
    {
        shadowStartPoint = shadow.localPosition;
    }

    /// <summary>
    /// Puts the bird back into its perched state for a new time period, undoing what any flight may
    /// have left behind.
    /// </summary>
    void ResetBird() {
        perched = true;
        // Flights reparent birdFlying to an NPC or to the spline, so it is brought back under this
        // object first.
        birdFlying.parent = transform;
        birdAnimator.SetTrigger("Idle");
        nuggetPath.enabled = false;
        // DOKill(false) stops running tweens without completing them, so their OnComplete
        // callbacks do not move the bird afterwards.
        birdFlying.DOKill(false);
        StopAllCoroutines();
        birdFlying.GetComponent<UnityEngine.Rendering.SortingGroup>().sortingOrder = 15;
        birdFlying.localPosition = new Vector3(-0.822f, 20);
        birdStationary.localPosition = birdStationaryStartPoint;
        // The start-of-room pickup is only queued once this quest has succeeded; otherwise
        // entering the playground does nothing here.
        if (QuestLog.GetQuestState("NuggetSchoolyard") == QuestState.Success)
        {
            environmentDataController.AddStartEvent(PickUpPlayerFromStart, Room.Playground, 0);
        }

        // The sprite set and glow are chosen fresh on every reset, so the look follows the quest
        // state at the start of each period.
        if (QuestLog.GetQuestState("FinalMorningTime") == QuestState.Success) {
            birdHeadFlyingRenderer.sprite = curedHead;
            birdHeadStationaryRenderer.sprite = curedHead;
            birdBodyRenderer.sprite = curedBody;
            curedGlowStationary.enabled = true;
            curedGlowFlying.enabled = true;
        } else {
            birdHeadFlyingRenderer.sprite = gooHead;
            birdHeadStationaryRenderer.sprite = gooHead;
            birdBodyRenderer.sprite = gooBody;
            curedGlowStationary.enabled = false;
            curedGlowFlying.enabled = false;
        }
    }

    /// <summary>
    /// Marks the player dead in the environment data before the carry-and-drop coroutine starts,
    /// which ends by calling a death.
    /// </summary>
    void PickUpPlayer() {
        environmentDataController.SetPlayerState(PlayerState.Dead, false);
        StartCoroutine(FlyAwayWithPlayer());
    }

    /// <summary>
    /// Queued by ResetBird. Without the lunch quest the player is grabbed, and at recess the death
    /// panel is told to reset to the previous time first; with it, the bird flies off for the
    /// negotiation instead.
    /// </summary>
    void PickUpPlayerFromStart() {
        if (QuestLog.GetQuestState("NuggetLunch") != QuestState.Success) {
            if (environmentDataController.GetCurrentTime() == TimePeriod.RecessTime) {
                FindAnyObjectByType<DeathPanel>(FindObjectsInactive.Include).SetResetToPreviousTime();
            }
            PickUpPlayer();
        } else {
            StartCoroutine(FlyToNuggetNegotiation());
        }
    }

    /// <summary>
    /// Swaps to the flying sprite after a one second delay and moves both bird and shadow over one
    /// second to a fixed spot, the shadow landing at the player's shadow height.
    /// </summary>
    IEnumerator FlyToNuggetNegotiation() {
        environmentDataController.AddWait();
        yield return new WaitForSeconds(1);
        birdFlying.localScale = new Vector3(-1, 1, 1);
        birdFlying.position = birdStationary.position;
        birdStationary.position = new Vector3(0, 20);
        birdFlying.DOMove(new Vector3(-1.74f, -0.317f), 1).SetEase(Ease.Linear)
        .OnComplete(() => {
            SFXManager.instance.PlayEnvironmentSFX("Bird");
        });
        shadow.DOMove(new Vector3(-1.74f, NPCManager.Instance.GetPlayerController().GetShadowYValue()), 1).SetEase(Ease.Linear);
        environmentDataController.RemoveWait();
    }

    /// <summary>
    /// The perched guard keeps repeated calls from snapping birdFlying back onto the perch in the
    /// middle of a flight.
    /// </summary>
    public void Unperch() {
        if (perched) {
            birdFlying.position = birdStationary.position;
            birdStationary.position = new Vector3(0, 20);
            SFXManager.instance.PlayEnvironmentSFX("Bird");
            perched = false;
        }
    }

    /// <summary>
    /// Unlike Unperch this is unconditional and uses local positions, so it also works after
    /// birdFlying was moved in world space.
    /// </summary>
    public void RePerch() {
        birdStationary.localPosition = birdStationaryStartPoint;
        birdFlying.localPosition = new Vector3(0, 20);
        perched = true;
    }

    /// <summary>
    /// Tweens back to the perch point over one second, and only on completion swaps back to the
    /// stationary sprite so the swap is not visible mid-flight.
    /// </summary>
    void ReturnToPerchNugget()
    {
        birdFlying.localScale = Vector3.one;
        birdFlying.DOLocalMove(birdStationaryStartPoint, 1).SetEase(Ease.Linear)
        .OnComplete(() => {
            birdStationary.localPosition = birdStationaryStartPoint;
            birdFlying.position = new Vector3(0, 20);
        });
        shadow.DOLocalMove(shadowStartPoint, 1).SetEase(Ease.Linear);
    }

    /// <summary>
    /// Tweened overload that changes only the shadow's local Y, leaving X and Z as they are.
    /// </summary>
    void SetShadowY(float y, float duration)
    {
        shadow.transform.DOLocalMoveY(y, duration);
    }

    /// <summary>
    /// Instant overload that also zeroes local X and Z, unlike the tweened one.
    /// </summary>
    void SetShadowY(float y)
    {
        shadow.transform.localPosition = new Vector3(0, y, 0);
    }
    /// <summary>
    /// Chooses the short final-morning flight or the regular one depending on whether that quest
    /// has succeeded.
    /// </summary>
    void AttackRegis() {
        if (QuestLog.GetQuestState("FinalMorningTime") != QuestState.Success)
        {
            StartCoroutine(FlyToRegis());
        }
        else
        {
            StartCoroutine(FlyToRegisFinal());
        }
    }

    /// <summary>
    /// Waits the same two seconds as the tween, starts the struggle, then parents the bird to that
    /// NPC so it follows the struggle until DetachFromRegis.
    /// </summary>
    IEnumerator FlyToRegis() {
        environmentDataController.AddWait();
        NPCManager.Instance.AddCameraTarget(birdFlying);
        Unperch();
        birdFlying.DOMove(new Vector2(1.7f, 0.156f), 2);
        yield return new WaitForSeconds(2);
        FindObjectOfType<Regis>().StruggleWithBird();
        birdFlying.SetParent(NPCManager.Instance.GetNPC("Regis").transform);
        NPCManager.Instance.RemoveCameraTarget(birdFlying);
        environmentDataController.RemoveWait();
    }

    /// <summary>
    /// Shorter 0.75 second version that starts the struggle without reparenting the bird.
    /// </summary>
    IEnumerator FlyToRegisFinal() {
        environmentDataController.AddWait();
        NPCManager.Instance.AddCameraTarget(birdFlying);
        Unperch();
        birdFlying.DOMove(new Vector2(.317f, 0.486f), 0.75f);
        yield return new WaitForSeconds(0.75f);
        FindObjectOfType<Regis>().StruggleWithBird();
        NPCManager.Instance.RemoveCameraTarget(birdFlying);
        environmentDataController.RemoveWait();
    }

    /// <summary>
    /// Undoes the reparenting done by FlyToRegis before moving the bird away.
    /// </summary>
    public void DetachFromRegis() {
        birdFlying.parent = this.transform;
        birdFlying.DOMove(new Vector3(-0.253f, -0.636f), 0.25f);
    }

    /// <summary>
    /// The wait added here is released only in the tween's OnComplete, after the window break is
    /// shown.
    /// </summary>
    public void FlyThruWindow() {
        environmentDataController.AddWait();
        SFXManager.instance.PlayEnvironmentSFX("BasicHit");
        birdAnimator.SetTrigger("Missile");
        birdFlying.DOMove(new Vector3(-1.964f, 0.112f), 0.5f).SetEase(Ease.Linear)
        .OnComplete(() => {
            // The instant overload moves the shadow to local Y 10, which also resets its local X
            // to zero.
            SetShadowY(10);
            GameObject.Find("PlaygroundWindowBroken").GetComponent<SpriteRenderer>().enabled = true;
            SFXManager.instance.PlayEnvironmentSFX("Shatter");
            // Sort order drops from 15 to -11 so the bird draws behind the other sprites once it
            // is through the window; ReturnToPerchFromWindow restores 15.
            birdFlying.GetComponent<UnityEngine.Rendering.SortingGroup>().sortingOrder = -11;
            environmentDataController.RemoveWait();
        });
    }

    /// <summary>
    /// Restores sorting and shadow, points the camera at the bird, then flies it over two seconds
    /// either to an NPC (regular morning) or back to the perch (final morning), releasing the wait
    /// on arrival.
    /// </summary>
    public void ReturnToPerchFromWindow() {
        environmentDataController.AddWait();
        birdAnimator.SetTrigger("Idle");
        SFXManager.instance.PlayEnvironmentSFX("Bird");
        birdFlying.GetComponent<UnityEngine.Rendering.SortingGroup>().sortingOrder = 15;
        SetShadowY(-0.1f);
        NPCManager.Instance.SetCameraToTransform(birdFlying.transform);
        if (QuestLog.GetQuestState("FinalMorningTime") != QuestState.Success) {
            // The shadow first snaps to -0.1 just above, then tweens to the landing height over
            // the same two seconds as the flight.
            SetShadowY(-0.82f, 2f);
            birdFlying.DOMove(new Vector2(-0.253f, 0.6f), 2).OnComplete(() => {
                NPCManager.Instance.GetNPC("Lily").DelayStartInteract(1, "Birdy");
                SFXManager.instance.PlayEnvironmentSFX("Bird");
                environmentDataController.RemoveWait();
            });
        } else {
            SetShadowY(-0.46f, 2f);
            birdFlying.DOMove(new Vector2(-0.822f, 0.33f), 2).OnComplete(() =>{
                NPCManager.Instance.RemoveCameraTarget(birdFlying.transform);
                RePerch();
                NPCManager.Instance.GetNPC("Nugget").DelayStartInteract(0.5f, "HelpNugget");
                environmentDataController.RemoveWait();
            });
        }
    
    }

    /// <summary>
    /// Entry point that starts the FlyToNPC coroutine for the named NPC.
    /// </summary>
    void StartPickUpNPC(string npcName) {
        StartCoroutine(FlyToNPC(npcName));
    }

    /// <summary>
    /// Faces the bird toward the target by comparing X, hovers 0.15 above it, and waits 1.5 s (half
    /// a second past the tween) before the target fires its grab dialogue.
    /// </summary>
    IEnumerator FlyToNPC(string npc)
    {
        NPCBehavior targetNPC = NPCManager.Instance.GetNPC(npc);
        environmentDataController.AddWait();
        Unperch();
        // Passes true, giving scale (1,1,1), when the target has the larger X; otherwise the bird
        // is mirrored.
        SetDirection(birdFlying.position.x < targetNPC.transform.position.x);
        birdFlying.DOMove(targetNPC.transform.position + new Vector3(0, 0.15f), 1);
        yield return new WaitForSeconds(1.5f);
        if (npc == "Nugget") {
            targetNPC.SetDirection(true);
        }
        targetNPC.FireDialogue("StartBirdGrab");
        environmentDataController.RemoveWait();
    }

    void StartFlyAwayWithNPC(string npcName) {
        StartCoroutine(FlyAwayWithNPC(npcName));
    }

    /// <summary>
    /// Carries an NPC already under the bird: parenting makes the NPC follow the rising tween, and
    /// colliders, shadow and sorting are changed in steps over 2.5 s in total.
    /// </summary>
    IEnumerator FlyAwayWithNPC(string npcName)
    {
        environmentDataController.AddWait();
        NPCBehavior targetNPC = NPCManager.Instance.GetNPC(npcName);
        // From here the NPC moves with birdFlying, so the climb to (0.525, 3) also carries it
        // there.
        targetNPC.transform.parent = birdFlying;

        targetNPC.SetColliders(false);
        targetNPC.SetAnimatorTrigger("Flail");
        yield return new WaitForSeconds(0.5f);
        targetNPC.SetShadow(false);
        birdFlying.DOMove(new Vector3(0.525f, 3), 2).SetEase(Ease.InExpo);
        yield return new WaitForSeconds(.5f);
        targetNPC.OverrideSortingGroup(10);
        yield return new WaitForSeconds(1.5f);
        environmentDataController.RemoveWait();
    }

    void StartFlyAwayWithNugget()
    {
        StartCoroutine(FlyAwayWithNugget());
    }

    /// <summary>
    /// Same carry as FlyAwayWithNPC but with a longer three second climb, after which control
    /// passes to the spline flight.
    /// </summary>
    IEnumerator FlyAwayWithNugget()
    {
        environmentDataController.AddWait();
        NPCBehavior targetNPC = NPCManager.Instance.GetNPC("Nugget");
        targetNPC.SetLockDirection(false);
        targetNPC.SetDirection(true);
        targetNPC.transform.parent = birdFlying;

        targetNPC.SetColliders(false);
        targetNPC.SetAnimatorTrigger("Flying");
        yield return new WaitForSeconds(0.5f);
        targetNPC.SetShadow(false);
        birdFlying.DOMove(new Vector3(2.755f, 1.28f), 3).SetEase(Ease.InExpo);
        yield return new WaitForSeconds(.5f);
        targetNPC.OverrideSortingGroup(10);
        yield return new WaitForSeconds(3f);
        NPCManager.Instance.GetNPC("Nugget").FireDialogue("Weeee");
        // The spline coroutine runs up to its first yield at once and adds its own wait there,
        // before the RemoveWait below releases this one.
        StartCoroutine(FlyNuggetAcrossPlayground(true));
        environmentDataController.RemoveWait();
    }

    void SetDirection(bool dir)
    {
        if (dir)
        {
            birdFlying.transform.localScale = new Vector3(1, 1, 1);
        }
        else
        {
            birdFlying.transform.localScale = new Vector3(-1, 1, 1);
        }
    }

    /// <summary>
    /// Moves the bird along nuggetPath over two seconds by feeding elapsed/duration as the spline
    /// percent, e.g. 1.2 s elapsed gives 0.6; once past the halfway second the player is turned
    /// each frame. addWaits lets AttachNPC run the same flight without holding the environment.
    /// </summary>
    IEnumerator FlyNuggetAcrossPlayground(bool addWaits) {
        SetDirection(false);
        NPCManager.Instance.GetNPC("Nugget").SetDirection(true);
        nuggetPath.enabled = true;
        // The bird is placed at the positioner's origin so the positioner's movement moves the
        // bird and anything attached under it.
        birdFlying.parent = nuggetPath.transform;
        birdFlying.localPosition = Vector3.zero;

        if (addWaits) {
            environmentDataController.AddWait();
        }
        
        float duration = 2f;
        float i = 0;
        while (i < duration) {
            i+=Time.deltaTime;
            nuggetPath.SetPercent(i/duration, false, false);
            if (i > duration/2f)
            {
                NPCManager.Instance.GetPlayerController().SetDirection(false);
            }
            yield return null;
        }

        if (addWaits) {
           environmentDataController.RemoveWait();
        }
    }

    void DropNPC(string npcName) {
        StartCoroutine(DropNPCCoroutine(npcName));
    }

    /// <summary>
    /// Drops the NPC from above the spot where FlyAwayWithNPC climbed to, falling from Y 1.5 to
    /// -0.9 in 0.5 s, then plays the splat and moves the body to Y -3.5.
    /// </summary>
    IEnumerator DropNPCCoroutine(string npcName) {
        environmentDataController.AddWait();
        Transform targetTransform = NPCManager.Instance.GetNPC(npcName).transform;
        targetTransform.position = new Vector3(0.525f, 1.5f);
        targetTransform.DOMove(new Vector3(0.525f, -0.9f), 0.5f).SetEase(Ease.Linear);
        yield return new WaitForSeconds(0.5f);
        SFXManager.instance.PlayEnvironmentSFX("GoreSplat2");
        SFXManager.instance.PlayEnvironmentSFX("Bang", 1);
        birdSplatParticles.Play();
        birdBloodSplatter.enabled = true;
        targetTransform.position = new Vector3(0.525f, -3.5f);

        // If the Dialogue System actor field checked here reads Seizing, that NPC is moved away,
        // marked Exploded, and the explosion plays at the blood splatter position.
        if (DialogueLua.GetActorField("Cindy", "Status").asString == "Seizing") {
            NPCManager.Instance.GetNPC("Cindy").transform.position = new Vector3(0, -5, 0);
            NPCManager.Instance.GetNPC("Cindy").UpdateNPCStatus("Exploded");
            cindyExplosion.transform.position = birdBloodSplatter.transform.position;
            cindyExplosion.Explode();
            FindAnyObjectByType<Teacher>().SetBloodySprites();    
        }
        environmentDataController.RemoveWait();
    }

    /// <summary>
    /// Full player death sequence: grab after 0.25 s, fly in over 1 s, climb over 2 s (3 s wait),
    /// fall for 0.5 s, splat, then after 2 s call a death whose ID depends on quest state and time
    /// period.
    /// </summary>
    IEnumerator FlyAwayWithPlayer()
    {
        yield return new WaitForSeconds(0.25f);
        PlayerController playerController = NPCManager.Instance.GetPlayerController();
        birdFlying.position = birdStationary.position;
        birdStationary.position = new Vector3(0, 20);
        SFXManager.instance.PlayEnvironmentSFX("Bird");

        // Mirrors the bird when the player is to its left so it flies in facing them; the scale is
        // reset to positive once the player is reached.
        if (playerController.transform.position.x < birdFlying.transform.position.x)
        {
            birdFlying.transform.localScale = new Vector3(-1, 1, 1);
        }
        else
        {
            birdFlying.transform.localScale = new Vector3(1, 1, 1);
        }

        birdFlying.DOMove(playerController.transform.position + new Vector3(0, 0.15f), 1);
        yield return new WaitForSeconds(1);
        birdFlying.transform.localScale = new Vector3(1, 1, 1);

        // Parenting makes the player follow the bird's climb, as with NPCs in FlyAwayWithNPC.
        playerController.transform.parent = birdFlying;
        playerController.SetCollider2D(false);
        playerController.SetAnimatorTrigger("Flail");
        playerController.SetSortingGroup(10);
        yield return new WaitForSeconds(0.5f);
        playerController.SetShadowEnabled(false);
        birdFlying.DOMove(new Vector3(0.525f, 3), 2).SetEase(Ease.InExpo);
        yield return new WaitForSeconds(3f);
        playerController.transform.parent = null;
        playerController.SetPosition(new Vector3(0.525f, 1.5f));
        playerController.transform.DOMove(new Vector3(0.525f, -0.9f), 0.5f).SetEase(Ease.Linear);
        yield return new WaitForSeconds(0.5f);
        SFXManager.instance.PlayEnvironmentSFX("GoreSplat2");
        SFXManager.instance.PlayEnvironmentSFX("Bang", 1);
        birdSplatParticles.Play();
        birdBloodSplatter.enabled = true;
        playerController.SetPosition(new Vector3(0.525f, -1.5f));
        yield return new WaitForSeconds(2);
        // With the schoolyard quest done, outside recess gives Bird2; at recess the first entry of
        // the lunch quest picks between the two nugget deaths. Without it the plain Bird death is
        // used.
        if (QuestLog.GetQuestState("NuggetSchoolyard") == QuestState.Success) {
            if (environmentDataController.GetCurrentTime() != TimePeriod.RecessTime)
            {
                playerController.CallDeath("Bird2");
            }
            else
            {
                if (QuestLog.GetQuestEntryState("NuggetLunch", 1) == QuestState.Success) {
                    playerController.CallDeath("BirdNuggetDead");
                } else {
                    playerController.CallDeath("BirdNuggetStudyHall");
                }
            }
        } else {
            playerController.CallDeath("Bird");
        }
    }

    void TakePlayerToNuggets() {
        StartCoroutine(FlyPlayerToRoof());
    }

    /// <summary>
    /// Grabs the player like FlyAwayWithPlayer but climbs to the left and changes room instead of
    /// dropping them.
    /// </summary>
    IEnumerator FlyPlayerToRoof()
    {
        environmentDataController.AddWait();
        yield return new WaitForSeconds(.25f);
        PlayerController playerController = NPCManager.Instance.GetPlayerController();
        birdFlying.position = birdStationary.position;
        birdStationary.position = new Vector3(0, 20);
        SFXManager.instance.PlayEnvironmentSFX("Bird");

        
        if (playerController.transform.position.x < birdFlying.transform.position.x)
        {
            birdFlying.transform.localScale = new Vector3(-1, 1, 1);
        }
        else
        {
            birdFlying.transform.localScale = new Vector3(1, 1, 1);
        }
        
        birdFlying.DOMove(playerController.transform.position + new Vector3(0, 0.15f), 1);
        yield return new WaitForSeconds(1);
        birdFlying.transform.localScale = new Vector3(-1, 1, 1);
        playerController.SetDirection(false);
        playerController.transform.parent = birdFlying;
        playerController.SetCollider2D(false);
        playerController.SetAnimatorTrigger("Flying");
        playerController.SetSortingGroup(10);
        yield return new WaitForSeconds(0.5f);
        playerController.SetShadowEnabled(false);
        birdFlying.DOMove(new Vector3(-2.15f, 3), 2).SetEase(Ease.InExpo);
        yield return new WaitForSeconds(2.5f);
        // The wait added at the start is released only in the room change callback, which also
        // queues the roof drop as that room's start event.
        EnvironmentManager.Instance.ChangeRoom(Room.RoofRight, () => {
            environmentDataController.RemoveWait();
            environmentDataController.AddStartEvent(StartDropPlayer, Room.RoofRight, 0);
        }, false);
    }

    void StartDropPlayer() {
        StartCoroutine(DropPlayerOnRoof());
    }

    /// <summary>
    /// Flies the carried player along nuggetPath in the new room and drops them halfway; the
    /// dropped flag makes the drop happen once although the halfway test stays true for the
    /// remaining frames.
    /// </summary>
    IEnumerator DropPlayerOnRoof()
    {
        environmentDataController.AddWait();
        NPCManager.Instance.GetPlayerController().SetAnimatorTrigger("Flying");
        bool dropped = false;
        birdFlying.transform.localScale = new Vector3(-1, 1, 1);
        NPCManager.Instance.GetPlayerController().SetDirection(true);
        NPCManager.Instance.GetPlayerController().transform.parent = birdFlying;
        // Same 0.15 offset below the bird used by FlyToNPC and AttachNPC.
        NPCManager.Instance.GetPlayerController().transform.localPosition = new Vector3(0, -0.15f, 0);
        nuggetPath.enabled = true;
        birdFlying.parent = nuggetPath.transform;
        birdFlying.localPosition = Vector3.zero;
        float duration = 2f;
        float i = 0;
        while (i < duration) {
            i+=Time.deltaTime;
            nuggetPath.SetPercent(i/duration, false, false);

            if (i > duration/2f && dropped == false)
            {
                dropped = true;
                DropPlayer();
                // DropPlayer has already added its own wait, so releasing this one here does not
                // leave the fall unguarded.
                environmentDataController.RemoveWait();
            }

            yield return null;
        }
    }


    /// <summary>
    /// Unparents the player and has them fall straight down at their current X to Y 0.65 - 1.3 =
    /// -0.65, restoring animator, shadow, collider and sorting in the completion callback.
    /// </summary>
    public void DropPlayer() {
        environmentDataController.AddWait();
        PlayerController playerController = NPCManager.Instance.GetPlayerController();
        float xPos = playerController.transform.position.x;
        playerController.transform.SetParent(null);
        playerController.SetAnimatorBool("OverrideWalk", true);
        playerController.SetAnimatorTrigger("Flail");
        playerController.WalkStraightLine(new Vector2(xPos, 0.65f - 1.3f), 0.35f, () => 
        {
            environmentDataController.RemoveWait();
            playerController.SetAnimatorBool("OverrideWalk", false);
            playerController.SetAnimatorTrigger("Idle");
            playerController.SetShadowEnabled(true);
            playerController.SetCollider2D(true);
            playerController.SetSortingGroup(SortingGroupID.Player);
            SFXManager.instance.PlayEnvironmentSFX("BasicHit");
        });
    }

   /// <summary>
   /// Hangs the given NPC 0.15 below the bird and runs the spline flight without adding waits.
   /// </summary>
   public void AttachNPC(Transform npcTransform) {
        npcTransform.position = birdFlying.position - new Vector3(0, 0.15f);
        npcTransform.parent = birdFlying;
        StartCoroutine(FlyNuggetAcrossPlayground(false));
    }
}
