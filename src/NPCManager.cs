/*
 * Keeps one scene-wide registry of NPCs keyed by GameObject name and acts as the go-between for
 * NPCs, the player and the ProCamera2D camera. Awake builds the registry and finds the player
 * controller and camera. Every later lookup, camera call and event handler reads those cached
 * references, so they are only valid after initialization. Two event channels drive bulk updates:
 * a time-period change resets and notifies every registered NPC, and a restart cancels their
 * walks. Camera methods replace, add or remove follow targets. The name-based ones are filtered to
 * NPCs in the room EnvironmentManager reports as current, and three of them are suppressed while
 * the camera lock is set.
 */
using UnityEngine;
using System.Collections.Generic;
using Com.LuisPedroFonseca.ProCamera2D;
using UnityEngine.Events;

public class NPCManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance to wake; later copies re-initialize it and then remove themselves.
    /// </summary>
    public static NPCManager Instance;
    /// <summary>
    /// Keyed by GameObject name and rebuilt from scratch on every InitializeNPCManager call, so
    /// NPCs spawned afterwards are absent until it runs again.
    /// </summary>
    Dictionary<string, NPCBehavior> npcs;

    [SerializeField] private VoidEventChannel timePeriodUpdated;
    [SerializeField] private VoidEventChannel callRestart;
    ProCamera2D proCamera2D;
    PlayerController playerController;

    public TimePeriod timeToSet;

    [SerializeField] private OverlaySO[] overlays;

    /// <summary>
    /// When true, the single-name SetCameraToNPC, SetCameraToTransform and the name-based
    /// AddCameraTarget do nothing; the other camera methods ignore it.
    /// </summary>
    bool lockCameraToNPC;


    public void SetCharactersTimePeriod(NPCBehavior excluded, TimePeriod timePeriod)
    {
        // Searches the scene rather than the dictionary, so it reaches every live NPCBehavior
        // whether registered or not; passing null excludes nothing.
        foreach(NPCBehavior npc in FindObjectsOfType<NPCBehavior>())
        {
            if(excluded != npc)
            {
                npc.SetNPCToTimePosition(timePeriod);
            }
        }
    }

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            InitializeNPCManager();
        }
        else
        {
            // A duplicate manager refreshes the existing one's cached scene references, then
            // destroys only this component, not its GameObject.
            Instance.InitializeNPCManager();
            Destroy(this);
        }
    }

    /// <summary>
    /// Called on awake. Adds NPCs to the dictionary
    /// used to facilitate easier access
    /// </summary>
    public void InitializeNPCManager()
    {
        playerController = FindObjectOfType<PlayerController>();
        npcs = new Dictionary<string, NPCBehavior>();
        foreach (NPCBehavior npc in FindObjectsOfType<NPCBehavior>())
        {
            // Dictionary.Add throws if two NPCs share a GameObject name.
            npcs.Add(npc.gameObject.name, npc);
        }

        proCamera2D = FindObjectOfType<ProCamera2D>();
    }

    public void UpdateNPCStatus(string NPC, string status)
    {
        // NPC must be a registered name, since GetNPC returns null for anything else and the
        // result is used directly.
        GetNPC(NPC).UpdateNPCStatus(status);
    }


    private void OnEnable()
    {

        timePeriodUpdated.OnEventRaised += OnTimePeriodUpdated;
        callRestart.OnEventRaised += OnCallRestart;
    }

    private void OnDisable()
    {
        timePeriodUpdated.OnEventRaised -= OnTimePeriodUpdated;
        callRestart.OnEventRaised -= OnCallRestart;
    }

    public NPCBehavior GetNPC(string name)
    {
        if (npcs.ContainsKey(name))
        {
            return npcs[name];
        }

        return null;
    }

    /// <summary>
    /// ON CALL
    /// Calls OnTimePeriodUpdated for all character in dictionary
    /// </summary>
    void OnTimePeriodUpdated()
    {
        foreach (NPCBehavior npc in npcs.Values)
        {
            // Each NPC's status is reset to "None" before its own time-period handler runs.
            npc.UpdateNPCStatus("None");
            npc.OnTimePeriodUpdated();
        }
    }

    private void OnCallRestart()
    {
        foreach (NPCBehavior npc in npcs.Values)
        {
            npc.CancelWalk();
        }
    }



    /// <summary>
    /// Sets camera to the npc named npcName
    /// if they are in the same room
    /// </summary>
    /// <param name="npcName"></param>
    public void SetCameraToNPC(string npcName)
    {
        // npcName must be registered, as the result of GetNPC is dereferenced directly. Existing
        // targets are cleared only when the NPC qualifies.
        if(!lockCameraToNPC && GetNPC(npcName).GetMyRoom() == EnvironmentManager.Instance.GetCurrentRoom())
        {
            proCamera2D.RemoveAllCameraTargets(0f);
            // Influence 1 on both axes, zero transition duration and no offset; the other
            // AddCameraTarget calls use the same values.
            proCamera2D.AddCameraTarget(GetNPC(npcName).transform, 1f, 1f, 0f, Vector2.zero);
        }
    }

    public void SetCameraToTransform(Transform target)
    {
        if(!lockCameraToNPC)
        {
            proCamera2D.RemoveAllCameraTargets(0f);
            proCamera2D.AddCameraTarget(target, 1f, 1f, 0f, Vector2.zero);
        }
    }

    /// <summary>
    /// Sets camera targets to the NPCS in the string
    /// if they are in the same room
    /// </summary>
    /// <param name="npcNames"></param>
    public void SetCameraToNPC(string[] npcNames)
    {
        // Targets are cleared before filtering, so if no named NPC is in the current room the
        // camera ends with no targets. The lock is not consulted.
        proCamera2D.RemoveAllCameraTargets(0f);
        for(int i = 0; i < npcNames.Length; i++)
        {
            if(GetNPC(npcNames[i]).GetMyRoom() == EnvironmentManager.Instance.GetCurrentRoom())
            {
                proCamera2D.AddCameraTarget(GetNPC(npcNames[i]).transform, 1f, 1f, 0f, Vector2.zero);
                print("added target");
            }
        }
    }


    /// <summary>
    /// Removes from camera based on name
    /// </summary>
    /// <param name="npcName"></param>
    public void RemoveCameraTarget(string npcName)
    {
        proCamera2D.RemoveCameraTarget(GetNPC(npcName).transform, 0f);
    }


    /// <summary>
    /// Adds to camera if: Not Locked, doesnt already exist and same room
    /// </summary>
    /// <param name="npcName"></param>
    public void AddCameraTarget(string npcName)
    {
        if (!lockCameraToNPC)
        {
            foreach (var characterTarget in proCamera2D.CameraTargets)
            {
                // Skips names already followed; Transform.name is the GameObject name, which
                // matches the dictionary key.
                if (characterTarget.TargetTransform.name == npcName)
                {
                    return;
                }
            }

            // Unlike the other name-based camera methods, an unknown name is tolerated here and
            // simply adds nothing.
            if(GetNPC(npcName) != null && GetNPC(npcName).GetMyRoom() == EnvironmentManager.Instance.GetCurrentRoom())
            {
                proCamera2D.AddCameraTarget(GetNPC(npcName).transform, 1f, 1f, 0f, Vector2.zero);
            }
        }
    }

    public void AddCameraTarget(Transform target)
    {
        proCamera2D.AddCameraTarget(target, 1f, 1f, 0f, Vector2.zero);
    }

    public void RemoveCameraTarget(Transform target)
    {
        proCamera2D.RemoveCameraTarget(target, 0f);
    }

    public void SetLockCamera(bool locked)
    {
        lockCameraToNPC = locked;
    }

    public void ShakeCamera(int preset)
    {
        // Requires a ProCamera2DShake component on the camera's GameObject; preset is passed
        // straight to its Shake overload.
        proCamera2D.GetComponent<ProCamera2DShake>().Shake(preset);
    }


    public void SetExclamation(Transform target)
    {
        playerController.SetExclamation(target);
    }

    public PlayerController GetPlayerController()
    {
        return playerController;
    }

    public Vector3 GetPlayerPosition()
    {
        return playerController.transform.position;
    }

    public OverlaySO GetOverlay(string overlayName)
    {
        // Linear search in inspector order where the first match wins; a miss logs the name and
        // returns null.
        for(int i = 0; i < overlays.Length; i++)
        {
            if(overlays[i].GetOverlayName() == overlayName)
            {
                return overlays[i];
            }
        }

        Debug.Log("Could not find overlay " + overlayName);
        return null;
    }
}
