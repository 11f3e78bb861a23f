/*
 * Stages an end-of-world sequence as a chain of meteor strikes on characters in the schoolyard.
 * Each strike places one of three reused meteor objects at a start point and tweens it linearly to
 * an impact point. On impact it shakes the camera, plays sounds, shows a ground object, parks the
 * meteor at (0, 20) and usually queues the next interaction on nugget by key, either directly or
 * through a delayed coroutine. The KidExplosion entries in kes supply physics debris: most strikes
 * stop earlier entries and activate the next, so indices 0 to 6 advance in story order.
 * BirdFlyDown and Thanks close the sequence, and Thanks returns to the title scene.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using PixelCrushers.DialogueSystem;
using UnityEngine.SceneManagement;
using UnityEngine;

public class ApocalypseController : MonoBehaviour
{
    /// <summary>
    /// Most timed steps below call AddWait before starting and RemoveWait when their tween or delay
    /// finishes, so each pair spans the step's whole duration.
    /// </summary>
    [SerializeField] private EnvironmentDataController environmentDataController;
    [SerializeField] private SpriteRenderer redSky;
    /// <summary>
    /// meteor1 serves the Janitor, Monty, Teacher, Carla, Cindy, final Emmy, Applegate and Felix
    /// strikes. Only RunMeteor1 calls SetActive(true) on it, so the later strikes are visible only
    /// after RunMeteor1 has run.
    /// </summary>
    [SerializeField] private GameObject meteor1;
    /// <summary>
    /// Used by the Alice strike and the first two Emmy strikes, and each of them activates it
    /// itself.
    /// </summary>
    [SerializeField] private GameObject meteor2;
    /// <summary>
    /// Used for the two slow strikes, Davey (1.5 s flight) and Regis (2 s flight), instead of the
    /// usual 0.4 s.
    /// </summary>
    [SerializeField] private GameObject meteor3;
    [SerializeField] private GameObject janitorGroundMeteor;
    [SerializeField] private GameObject montyGroundMeteor;
    [SerializeField] private GameObject teacherGroundMeteor;
    [SerializeField] private GameObject carlaGroundMeteor;
    [SerializeField] private GameObject aliceGroundMeteor;
    [SerializeField] private GameObject emmyMeteor1;
    [SerializeField] private GameObject emmyMeteor2;
    [SerializeField] private GameObject emmyMeteor3;
    [SerializeField] private GameObject cindyMeteor;
    [SerializeField] private GameObject daveyMeteor;
    [SerializeField] private Transform daveyFlare;
    [SerializeField] private GameObject applegateMeteor;
    [SerializeField] private GameObject felixMeteor;
    [SerializeField] private GameObject regisMeteor;
    [SerializeField] private Transform regisFlare;

    /// <summary>
    /// The two Emmy strikes switch entries 0 to 3 to sprite 0, so this array needs at least four
    /// entries.
    /// </summary>
    [SerializeField] private InteractableObjectBehavior[] veg;
    /// <summary>
    /// nugget receives the DelayStartInteract keys that link the steps, such as "Doomed", "Teacher"
    /// and "Done". It also serves as the camera target and as the rider in BirdFlyDown.
    /// </summary>
    [SerializeField] private NuggetCult nugget;

    [SerializeField] private Transform aBird;

    /// <summary>
    /// Toggles the red sky renderer, so two calls restore the original state.
    /// </summary>
    public void SetSky()
    {
        if (redSky.enabled) {redSky.enabled = false;}
        else {redSky.enabled = true;}
    }

    /// <summary>
    /// Holds the wait 0.25 s before the meteor appears. The flight runs from (3.5, 2.63) to (-1.3,
    /// -0.95), about 6 units in 0.4 s, or roughly 15 units per second.
    /// </summary>
    private IEnumerator RunMeteor1()
    {
        environmentDataController.AddWait();
        yield return new WaitForSeconds(0.25f);
        meteor1.SetActive(true);
        meteor1.transform.position = new Vector3(3.50f,2.63f);
        SFXManager.instance.PlayEnvironmentSFX("MeteorWhoosh");
        meteor1.transform.DOMove(new Vector3(-1.3f,-0.95f),0.4f).SetEase(Ease.Linear).OnComplete(() =>
        {
            NPCManager.Instance.ShakeCamera(0);
            // FindAnyObjectByType searches the scene on every call, so a Janitor must exist when
            // the meteor lands.
            FindAnyObjectByType<Janitor>().HitByMeteor();
            meteor1.transform.position = new Vector3(0f,20f);
            janitorGroundMeteor.SetActive(true);
            nugget.DelayStartInteract(1.5f,"Doomed");
            SFXManager.instance.PlayEnvironmentSFX("CannonExplosion");
            // RemoveWait runs inside the completion callback, so the wait covers the 0.25 s delay
            // plus the flight.
            environmentDataController.RemoveWait();
            NPCManager.Instance.GetNPC("Monty").SetDirection(true);
            NPCManager.Instance.GetNPC("Carla").SetDirection(false);
            NPCManager.Instance.GetNPC("Austin").SetDirection(false);
            NPCManager.Instance.GetNPC("Austin").SetPortraitIndex(2);
        });
    }

    private void MontyMeteor()
    {
        environmentDataController.AddWait();
        meteor1.transform.position = new Vector3(-1.68f,3.00f);
        SFXManager.instance.PlayEnvironmentSFX("MeteorWhoosh");
        meteor1.transform.DOMove(new Vector3(-1.72f,-0.9f),0.4f).SetEase(Ease.Linear).OnComplete(() =>
        {
            NPCManager.Instance.ShakeCamera(0);
            NPCManager.Instance.GetNPC("Monty").OverrideSortingGroup(-20);
            meteor1.transform.position = new Vector3(0f,20f);
            montyGroundMeteor.SetActive(true);
            nugget.DelayStartInteract(1.5f,"Teacher");
            SFXManager.instance.PlayEnvironmentSFX("CannonExplosion");
            // This is the first debris entry, so there is no earlier entry to stop.
            kes[0].Activate();
            environmentDataController.RemoveWait();
        });
    }

    private void TeacherMeteor()
    {
        environmentDataController.AddWait();
        meteor1.transform.position = new Vector3(5.19f,1.24f);
        SFXManager.instance.PlayEnvironmentSFX("MeteorWhoosh");
        meteor1.transform.DOMove(new Vector3(-1.36f,0.34f),0.4f).SetEase(Ease.Linear).OnComplete(() =>
        {
            FindAnyObjectByType<Teacher>().HeadExplodeMeteor();
            NPCManager.Instance.ShakeCamera(0);
            meteor1.transform.position = new Vector3(0f,20f);
            teacherGroundMeteor.SetActive(true);
            nugget.DelayStartInteract(1.5f,"Carla");
            SFXManager.instance.PlayEnvironmentSFX("CannonExplosion");
            environmentDataController.RemoveWait();
        });
    }

    private void CarlaMeteor()
    {
        environmentDataController.AddWait();
        meteor1.transform.position = new Vector3(-3.00f,1.8f);
        SFXManager.instance.PlayEnvironmentSFX("MeteorWhoosh");
        meteor1.transform.DOMove(new Vector3(0.57f,-0.48f),0.4f).SetEase(Ease.Linear).OnComplete(() =>
        {
            // Freezing kes[0] before activating kes[1] keeps the earlier debris lying where it
            // settled while new debris flies.
            kes[0].StopSim();
            kes[1].Activate();
            NPCManager.Instance.ShakeCamera(0);
            NPCManager.Instance.GetNPC("Carla").OverrideSortingGroup(-20);
            meteor1.transform.position = new Vector3(0f,20f);
            carlaGroundMeteor.SetActive(true);
            nugget.DelayStartInteract(1.5f,"Alice");
            SFXManager.instance.PlayEnvironmentSFX("CannonExplosion");
            environmentDataController.RemoveWait();
        });
    }

    public void AliceMeteor()
    {
        environmentDataController.AddWait();
        meteor2.SetActive(true);
        meteor2.transform.position = new Vector3(-0.84f,2.75f);
        SFXManager.instance.PlayEnvironmentSFX("MeteorWhoosh");
        meteor2.transform.DOMove(new Vector3(-0.851f,-0.402f),0.4f).SetEase(Ease.Linear).OnComplete(() =>
        {
            kes[1].StopSim();
            // The Alice strike throws two debris sets at once, and CindyMeteor later stops both
            // together.
            kes[2].Activate();
            kes[3].Activate();
            NPCManager.Instance.ShakeCamera(0);
            NPCManager.Instance.GetNPC("Alice").OverrideSortingGroup(-20);
            NPCManager.Instance.GetNPC("Austin").OverrideSortingGroup(-20);
            meteor2.transform.position = new Vector3(0f,20f);
            aliceGroundMeteor.SetActive(true);
            nugget.DelayStartInteract(1.5f,"Emmy");
            SFXManager.instance.PlayEnvironmentSFX("CannonExplosion");
            environmentDataController.RemoveWait();
        });
    }

    public void EmmyMeteor1()
    {
        environmentDataController.AddWait();
        meteor2.SetActive(true);
        meteor2.transform.position = new Vector3(1.403f,3.50f);
        SFXManager.instance.PlayEnvironmentSFX("MeteorWhoosh");
        // The meteor falls straight down at x 1.403, from y 3.5 to y 0.25, right where the two
        // plants in veg 0 and 1 change sprite.
        meteor2.transform.DOMove(new Vector3(1.403f,0.25f),0.4f).SetEase(Ease.Linear).OnComplete(() =>
        {
            NPCManager.Instance.GetNPC("Emmy").SetAnimatorTrigger("Flail");
            NPCManager.Instance.ShakeCamera(0);
            veg[0].SetSprite(0);
            veg[1].SetSprite(0);
            meteor2.transform.position = new Vector3(0f,20f);
            emmyMeteor1.SetActive(true);
            // The Emmy strikes queue their follow-up after 1 s instead of the 1.5 s used
            // elsewhere.
            nugget.DelayStartInteract(1f,"Emmy2");
            SFXManager.instance.PlayEnvironmentSFX("CannonExplosion");
            environmentDataController.RemoveWait();
        });
    }

    private void EmmyMeteor2()
    {
        environmentDataController.AddWait();
        meteor2.SetActive(true);
        meteor2.transform.position = new Vector3(2.128f,3.50f);
        SFXManager.instance.PlayEnvironmentSFX("MeteorWhoosh");
        meteor2.transform.DOMove(new Vector3(2.128f,0.25f),0.4f).SetEase(Ease.Linear).OnComplete(() =>
        {
            veg[2].SetSprite(0);
            veg[3].SetSprite(0);
            NPCManager.Instance.ShakeCamera(0);
            NPCManager.Instance.GetNPC("Emmy").SetDirection(true);
            meteor2.transform.position = new Vector3(0f,20f);
            emmyMeteor2.SetActive(true);
            nugget.DelayStartInteract(1f,"Emmy3");
            SFXManager.instance.PlayEnvironmentSFX("CannonExplosion");
            environmentDataController.RemoveWait();
        });
    }

    private void CindyMeteor()
    {
        environmentDataController.AddWait();
        meteor1.transform.position = new Vector3(-3.00f,1.8f);
        SFXManager.instance.PlayEnvironmentSFX("MeteorWhoosh");
        meteor1.transform.DOMove(new Vector3(2.39f,-0.32f),0.4f).SetEase(Ease.Linear).OnComplete(() =>
        {
            // Stops both entries started by AliceMeteor before starting kes[4].
            kes[2].StopSim();
            kes[3].StopSim();
            kes[4].Activate();
            NPCManager.Instance.ShakeCamera(0);
            NPCManager.Instance.GetNPC("Cindy").OverrideSortingGroup(-20);
            meteor1.transform.position = new Vector3(0f,20f);
            cindyMeteor.SetActive(true);
            nugget.DelayStartInteract(1.5f,"Emmy4");
            SFXManager.instance.PlayEnvironmentSFX("CannonExplosion");
            environmentDataController.RemoveWait();
        });
    }

    private void EmmyMeteor()
    {
        environmentDataController.AddWait();
        meteor1.transform.position = new Vector3(1.66f,4.00f);
        SFXManager.instance.PlayEnvironmentSFX("MeteorWhoosh");
        meteor1.transform.DOMove(new Vector3(1.66f,-0.00f),0.4f).SetEase(Ease.Linear).OnComplete(() =>
        {
            kes[4].StopSim();
            kes[5].Activate();
            NPCManager.Instance.ShakeCamera(0);
            NPCManager.Instance.GetNPC("Emmy").OverrideSortingGroup(-20);
            meteor1.transform.position = new Vector3(0f,20f);
            emmyMeteor3.SetActive(true);
            nugget.DelayStartInteract(1.5f,"Davey");
            SFXManager.instance.PlayEnvironmentSFX("CannonExplosion");
            environmentDataController.RemoveWait();
        });
    }

    public void DaveyMeteor()
    {
        environmentDataController.AddWait();
        meteor3.SetActive(true);
        meteor3.transform.position = new Vector3(-5f,1.8f);
        // No whoosh plays here, and the flight from (-5, 1.8) to (1.5, -0.72) takes 1.5 s, so this
        // meteor moves far slower than the 0.4 s strikes.
        meteor3.transform.DOMove(new Vector3(1.5f,-0.72f),1.5f).SetEase(Ease.Linear).OnComplete(() =>
        {
            // The camera moves to Davey before the shake, so the shake happens at the new view.
            NPCManager.Instance.SetCameraToNPC("Davey");
            NPCManager.Instance.ShakeCamera(0);
            meteor3.transform.position = new Vector3(0f,20f);
            daveyMeteor.SetActive(true);
            // The next interaction is not queued here: DelayApplegateEnter brings Applegate in 3 s
            // later and queues "Applegate" 0.5 s after that.
            StartCoroutine(DelayApplegateEnter());
            SFXManager.instance.PlayEnvironmentSFX("HelicopterExplosion");
            // Scales the flare from its current size to 5 over 2 s and then back over 2 s (two
            // Yoyo loops, 4 s in all), leaving it at its starting scale.
            daveyFlare.DOScale(5f,2f).SetEase(Ease.Linear).SetLoops(2,LoopType.Yoyo);
            environmentDataController.RemoveWait();
        });
    }

    /// <summary>
    /// Moves Applegate into the schoolyard at (-0.872, 0.141) after 3 s, then queues the
    /// "Applegate" interaction. This coroutine takes no wait of its own.
    /// </summary>
    private IEnumerator DelayApplegateEnter()
    {
        yield return new WaitForSeconds(3f);
        NPCManager.Instance.GetNPC("Applegate").ChangeRoom(Room.Schoolyard,new Vector2(-0.872f,0.141f));
        nugget.DelayStartInteract(0.5f,"Applegate");
    }

    private void ApplegateMeteor()
    {
        environmentDataController.AddWait();
        meteor1.transform.position = new Vector3(6f,3f);
        SFXManager.instance.PlayEnvironmentSFX("MeteorWhoosh");
        meteor1.transform.DOMove(new Vector3(-1.15f,-0.63f),0.4f).SetEase(Ease.Linear).OnComplete(() =>
        {
            NPCManager.Instance.ShakeCamera(0);
            NPCManager.Instance.GetNPC("Applegate").SetAnimatorTrigger("Axed");
            // Sets the NPC animator trigger and also calls GetMeteored on the scene's Applegate
            // component.
            FindAnyObjectByType<Applegate>().GetMeteored();
            meteor1.transform.position = new Vector3(0f,20f);
            applegateMeteor.SetActive(true);
            SFXManager.instance.PlayEnvironmentSFX("GoreSplat2");
            SFXManager.instance.PlayEnvironmentSFX("CannonExplosion");
            // Instead of a nugget interaction, this strike hands off to DelayFelixEnter, which
            // throws Felix out after 1 s.
            StartCoroutine(DelayFelixEnter());
            environmentDataController.RemoveWait();
        });
    }

    private IEnumerator DelayFelixEnter()
    {
        // This coroutine takes its own wait, so the wait stays held for 1 s after the strike's
        // RemoveWait on the same frame.
        environmentDataController.AddWait();
        yield return new WaitForSeconds(1f);
        FindAnyObjectByType<Felix>().GetThrownOutOfCar();
        environmentDataController.RemoveWait();
    }

    private void FelixMeteor()
    {
        environmentDataController.AddWait();
        meteor1.transform.position = new Vector3(0f,4f);
        SFXManager.instance.PlayEnvironmentSFX("MeteorWhoosh");
        meteor1.transform.DOMove(new Vector3(0f,-1.048f),0.4f).SetEase(Ease.Linear).OnComplete(() =>
        {
            // kes[5] is frozen and kes[6], the last debris entry, is launched.
            kes[5].StopSim();
            kes[6].Activate();
            NPCManager.Instance.ShakeCamera(0);
            NPCManager.Instance.GetNPC("Felix").OverrideSortingGroup(-20);
            meteor1.transform.position = new Vector3(0f,20f);
            felixMeteor.SetActive(true);
            // DelayEnterRegis brings in the next characters 1.5 s later and queues "Regis".
            StartCoroutine(DelayEnterRegis());
            SFXManager.instance.PlayEnvironmentSFX("CannonExplosion");
            environmentDataController.RemoveWait();
        });
    }

    private IEnumerator DelayEnterRegis()
    {
        environmentDataController.AddWait();
        yield return new WaitForSeconds(1.5f);
        // Regis and Stevie enter side by side at y 0.119, with x -0.905 and x -0.578.
        NPCManager.Instance.GetNPC("Regis").ChangeRoom(Room.Schoolyard,new Vector2(-0.905f,0.119f));
        NPCManager.Instance.GetNPC("Stevie").ChangeRoom(Room.Schoolyard,new Vector2(-0.578f,0.119f));
        nugget.DelayStartInteract(0.5f,"Regis");
        environmentDataController.RemoveWait();
    }

    private void RegisMeteor()
    {
        environmentDataController.AddWait();
        meteor3.SetActive(true);
        // The camera shakes with argument 3 while the meteor is still in flight and again with 0
        // at impact, so the shake spans the 2 s approach.
        NPCManager.Instance.ShakeCamera(3);
        meteor3.transform.position = new Vector3(9f,1.8f);
        meteor3.transform.DOMove(new Vector3(-0.63f,0.33f),2f).SetEase(Ease.Linear).OnComplete(() =>
        {
            NPCManager.Instance.ShakeCamera(0);
            NPCManager.Instance.GetNPC("Regis").OverrideSortingGroup(-20);
            NPCManager.Instance.GetNPC("Stevie").OverrideSortingGroup(-20);
            NPCManager.Instance.GetNPC("Teacher").OverrideSortingGroup(-20);
            meteor3.transform.position = new Vector3(0f,20f);
            regisMeteor.SetActive(true);
            SFXManager.instance.PlayEnvironmentSFX("HelicopterExplosion");
            regisFlare.DOScale(5f,2f).SetEase(Ease.Linear).SetLoops(2,LoopType.Yoyo);
            // Queues "Done" after 3 s, the longest follow-up delay in the chain.
            nugget.DelayStartInteract(3f,"Done");
            SFXManager.instance.FadeOutMusic(0f, "None");
            environmentDataController.RemoveWait();
        });
    }

    /// <summary>
    /// Holds the wait for 9 s while the thanks UI runs, starts the music fade, waits 1.1 s more,
    /// then releases the wait. After that it resets the dialogue database while keeping loaded
    /// databases, resets environment data and loads TitleScreen, about 10.1 s after start.
    /// </summary>
    private IEnumerator Thanks()
    {
        environmentDataController.AddWait();
        nugget.SetCameraToSelf();
        FindAnyObjectByType<UIController>().RunThanks();
        EnvironmentManager.Instance.SetEndWorld();
        yield return new WaitForSeconds(9f);
        SFXManager.instance.FadeOutMusic(1f, "None");
        yield return new WaitForSeconds(1.1f);
        environmentDataController.RemoveWait();
        // The reset comes before LoadScene, so the title scene starts with dialogue variables at
        // their initial values.
        DialogueManager.instance.ResetDatabase(DatabaseResetOptions.KeepAllLoaded);
        environmentDataController.ResetToTitle();
        SceneManager.LoadScene("TitleScreen");
    }

    /// <summary>
    /// Flies the bird down to (-0.25, -0.64) in 2 s and waits for it to arrive. It then parents
    /// nugget to the bird and flies both to (2.85, 0.45), hands nugget to BirdBehavior and queues
    /// "Final".
    /// </summary>
    private IEnumerator BirdFlyDown()
    {
        environmentDataController.AddWait();
        nugget.SetCameraToSelf();
        aBird.DOMove(new Vector3(-0.25f,-0.64f),2f);
        SFXManager.instance.PlayEnvironmentSFX("Bird");
        yield return new WaitForSeconds(2f);
        nugget.SetDirection(true);
        nugget.SetAnimatorTrigger("Flying");
        // Parenting nugget to aBird makes it follow the bird's next tween without a tween of its
        // own.
        nugget.transform.parent = aBird;
        nugget.SetShadow(false);
        // InCubic starts slowly and speeds up. The 3 s wait that follows outlasts this 2 s tween,
        // so the bird has arrived before AttachNPC.
        aBird.DOMove(new Vector3(2.85f,0.45f),2f).SetEase(Ease.InCubic);
        yield return new WaitForSeconds(3f);
        FindAnyObjectByType<BirdBehavior>().AttachNPC(nugget.transform);
        nugget.SetDirection(true);
        nugget.SetLockDirection(true);
        // "Final" starts 0.5 s after this call, while the wait is still held for the next 3 s.
        nugget.DelayStartInteract(0.5f,"Final");
        yield return new WaitForSeconds(3);
        environmentDataController.RemoveWait();
    }

    /// <summary>
    /// One set of ragdoll debris. Activate shows it and launches the head and body with fixed
    /// velocities. StopSim freezes them and turns off the floor collider they rest on.
    /// </summary>
    [System.Serializable]
    private class KidExplosion
    {
        public GameObject mainObject;
        public Rigidbody2D head;
        public Rigidbody2D body;
        public Collider2D floorCollider;
        public Vector2 headDirection;
        public Vector2 bodyDirection;
        public float headRotation;
        public float bodyRotation;

        public void Activate()
        {
            mainObject.SetActive(true);
            // Rigidbody2D velocity is in world units per second, and angularVelocity is in degrees
            // per second.
            head.velocity = headDirection;
            body.velocity = bodyDirection;
            head.angularVelocity = headRotation;
            body.angularVelocity = bodyRotation;
        }

        public void StopSim()
        {
            // Turning off simulation holds both bodies exactly where they are, and turning off
            // floorCollider keeps it out of later physics.
            head.simulated = false;
            body.simulated = false;
            floorCollider.enabled = false;
        }
    }

    /// <summary>
    /// Indices 0 to 6 are used in strike order, so at least seven entries must be assigned.
    /// </summary>
    [SerializeField] private KidExplosion[] kes;
}
