/*
 * Scene-wide singleton that owns the level's rooms, moves the player between them and drives
 * time-period changes, save-data unlocks and Steam achievements. Awake builds a
 * Room-to-EnvironmentRoom map, activates a start room chosen from startTime plus quest and Lua
 * state, loads the active save and mirrors its unlocks into Dialogue System variables. Every room
 * change runs through the WaitForRoomTransition coroutine: fade out, swap rooms, place the player
 * at the pending access point, run an optional arrival callback, then fade in. The pending access
 * point is consumed and cleared during that swap.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Com.LuisPedroFonseca.ProCamera2D;
using PixelCrushers.DialogueSystem;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using HeathenEngineering.SteamworksIntegration.API;
using System;
using Febucci.UI.Effects;
using DG.Tweening;

public class EnvironmentManager : MonoBehaviour
{
    /// <summary>
    /// Default camera top and bottom limits, tweened back to by ResetCameraBoundaries after an
    /// override.
    /// </summary>
    private const float topBoundary = 1.275f;
    private const float bottomBoundary = -1.51f;
    public static EnvironmentManager Instance;
    [SerializeField]
    private EnvironmentDataController environmentDataController;
    /// <summary>
    /// Lookup from the Room enum to its scene object, filled once in Awake.
    /// </summary>
    Dictionary<Room, EnvironmentRoom> rooms;
    /// <summary>
    /// Room currently shown; it is replaced inside WaitForRoomTransition after the fade-out delay.
    /// </summary>
    EnvironmentRoom currentRoom;
    [SerializeField]
    private VoidEventChannel environmentTransitionStart;
    [SerializeField]
    private VoidEventChannel environmentTransitionDark;
    [SerializeField]
    private VoidEventChannel environmentTransitionEnd;

    /// <summary>
    /// Pending spawn transform for the next transition; WaitForRoomTransition moves the player
    /// there and then sets it back to null, so null means no spawn point has been chosen yet.
    /// </summary>
    Transform activeAccessPoint;

    private PlayerController playerController;

    [SerializeField]
    public TimePeriod startTime;

    public PathFinding pathFinder;

    [SerializeField]
    private ProCamera2DNumericBoundaries triggerBoundaries;

    /// <summary>
    /// Room to return to for each time period, read by ChangeTimePeriod(TimePeriod); seeded with
    /// the actual start room in Start and overwritten whenever a period is entered with an explicit
    /// room.
    /// </summary>
    private Dictionary<TimePeriod, Room> startRooms;

    private SaveData saveData;

    [SerializeField]
    private VoidEventChannel enableColorBlind;

    [SerializeField]
    private WiggleBehavior wiggle;
    [SerializeField]
    private WaveBehavior wave;

    public SaveData GetSaveData() {
        return saveData;
    }

    /// <summary>
    /// Uses startTime rather than the data controller's current time, so NPCs go to their
    /// start-of-scene positions.
    /// </summary>
    public void SetCharactersTimePeriod() {
        foreach (NPCBehavior npcBehavior in FindObjectsOfType<NPCBehavior>())
        {
            npcBehavior.SetNPCToTimePosition(startTime);
        }
    }

    private void Awake()
    {
        // The first instance becomes the singleton; a later one destroys only this component, not
        // its GameObject.
        if (Instance == null) {
            Instance = this;
        } else {
            Destroy(this);
        }

        //Initialize Rooms
        EnvironmentRoom[] roomsList = GetComponentsInChildren<EnvironmentRoom>(true);
        playerController = FindObjectOfType<PlayerController>();

        startRooms = new Dictionary<TimePeriod, Room>();

        // Rooms are gathered including inactive children, so disabled rooms are registered too;
        // two rooms with the same Room value would make Add throw.
        rooms = new Dictionary<Room, EnvironmentRoom>();
        foreach (EnvironmentRoom environmentRoom in roomsList) {
            rooms.Add(environmentRoom.GetRoom(), environmentRoom);
        }

        environmentDataController.InitializeCurrentTime(startTime);

        // GetStartRoom must return a registered room, otherwise the dictionary lookup in
        // SetActiveRoom throws; unlisted periods give Room.None.
        SetActiveRoom(GetStartRoom());
        // Loads the slot index stored in the ActiveFile pref, 0 when unset; saveData stays null
        // until here, so InitializeUnlockVariables has to come after this line.
        saveData = SaveLoadFile.LoadGame(PlayerPrefs.GetInt("ActiveFile"));

        InitializeUnlockVariables();
    }

    /// <summary>
    /// Saves only when the first-run flag was actually set, so repeated calls don't rewrite the
    /// file.
    /// </summary>
    private void TurnOffNewFile() {
        if(saveData.newFile) {
            saveData.newFile = false;
            saveData.SaveGame();
        }
    }

    /// <summary>
    /// Same pattern as TurnOffNewFile, for the monstermon tutorial flag.
    /// </summary>
    private void TurnOffMonstermonTutorial() {
        if(saveData.monstermonTutorial) {
            saveData.monstermonTutorial = false;
            saveData.SaveGame();
        }
    }

    /// <summary>
    /// Copies each saved unlock into a Lua variable that dialogue conditions can test; only true
    /// flags are written, so a locked item leaves any existing variable as it is.
    /// </summary>
    public void InitializeUnlockVariables() {

        if(saveData.unlocks[(int)UnlockablesManager.UNLOCKS.PLAYBOOK]) {
            DialogueLua.SetVariable("UnlockedItem.Playbook", true);
        }

        if(saveData.unlocks[(int)UnlockablesManager.UNLOCKS.VENTMAP]) {
            DialogueLua.SetVariable("UnlockedItem.VentMap", true);
        }

        if(saveData.unlocks[(int)UnlockablesManager.UNLOCKS.MOP]) {
            DialogueLua.SetVariable("UnlockedItem.Mop", true);
        }

        if(saveData.unlocks[(int)UnlockablesManager.UNLOCKS.GATORNUGGET]) {
            DialogueLua.SetVariable("UnlockedItem.GatorNugget", true);
        }

        if(saveData.unlocks[(int)UnlockablesManager.UNLOCKS.WHITEFLOWER]) {
            DialogueLua.SetVariable("UnlockedItem.WhiteFlower", true);
        }

        if(saveData.unlocks[(int)UnlockablesManager.UNLOCKS.SUPERCURE]) {
            DialogueLua.SetVariable("UnlockedItem.SuperCure", true);
        }

        if(saveData.unlocks[(int)UnlockablesManager.UNLOCKS.DECODER]) {
            DialogueLua.SetVariable("UnlockedItem.Decoder", true);
        }
        
        if(saveData.unlocks[(int)UnlockablesManager.UNLOCKS.CARREMOTE]) {
            DialogueLua.SetVariable("UnlockedItem.CarRemote", true);
        }
        
        // Requires an ItemShelfBehavior in the scene; without one FindAnyObjectByType yields null
        // and this call throws.
        FindAnyObjectByType<ItemShelfBehavior>().InitializeItems(saveData);
        saveData.SaveGame();
    }

    /// <summary>
    /// Advances the saved day, e.g. 3 to 4. If the final unlock is still missing it also re-enables
    /// the monstermon tutorial and grants that unlock, whose own save stores both changes;
    /// otherwise it just saves the new day.
    /// </summary>
    public void UnlockFinal() {
        GetSaveData().Day++;

        if(!saveData.unlocks[(int)UnlockablesManager.UNLOCKS.LINDA]) {
            // Set before SetUnlockedItem so the save performed there already includes this flag.
            saveData.monstermonTutorial = true;
            SetUnlockedItem((int)UnlockablesManager.UNLOCKS.LINDA);
        } else {
            saveData.SaveGame();
        }
    }

    public void SetEndWorld() {
        SetAchievement("Apocalypse");
        saveData.endedTheWorld = true;
        saveData.SaveGame();
    }

    /// <summary>
    /// String overload for callers that can only pass text such as "3"; int.Parse throws on
    /// non-numeric input.
    /// </summary>
    private void SetUnlockedItem(string item) {
        SetUnlockedItem(int.Parse(item));
    }

    /// <summary>
    /// Marks the unlock and saves before awarding the achievement mapped to that index; an index
    /// with no case is saved without any achievement.
    /// </summary>
    public void SetUnlockedItem(int item) {
        saveData.unlocks[item] = true;
        saveData.SaveGame();
        switch(item) {
            case (int)UnlockablesManager.UNLOCKS.PLAYBOOK:
                SetAchievement("TeacherMission");
                break;
            case (int)UnlockablesManager.UNLOCKS.VENTMAP:
                SetAchievement("CarlaMission");
                break;
            case (int)UnlockablesManager.UNLOCKS.MOP:
                SetAchievement("JanitorMission");
                break;
            case (int)UnlockablesManager.UNLOCKS.GATORNUGGET:
                SetAchievement("DaveyMission");
                break;
            case (int)UnlockablesManager.UNLOCKS.WHITEFLOWER:
                SetAchievement("EmmyMission");
                break;
            case (int)UnlockablesManager.UNLOCKS.SUPERCURE:
                // The same unlock awards one of two achievements, depending on whether entry 3 of
                // the FelixStudyHall quest has succeeded.
                if(QuestLog.GetQuestEntryState("FelixStudyHall", 3) != QuestState.Success)
                    SetAchievement("FelixMission");
                else
                    SetAchievement("MontyMission");   
                break;
            case (int)UnlockablesManager.UNLOCKS.DECODER:
                SetAchievement("AliceMission");
                break;
            case (int)UnlockablesManager.UNLOCKS.CARREMOTE:
                SetAchievement("NuggetMission");
                break;
            case (int)UnlockablesManager.UNLOCKS.LINDA:
                SetAchievement("FinalMission");
                break;
        }
    }

    private void SetUnlockedMonstermon(string index) {
        SetUnlockedMonstermon(int.Parse(index));
    }

    /// <summary>
    /// Acts only on the first unlock of an index: achievement, sound, optional popup, then the flag
    /// and a save. Repeat calls do nothing, and the FirstMonstermon achievement is requested on
    /// every first unlock.
    /// </summary>
    public void SetUnlockedMonstermon(int index, bool uiPopout = true) {
        if(!saveData.monstermon[index]) {
            SetAchievement("FirstMonstermon");
            SFXManager.instance.PlayGetItem();
            if(uiPopout)
                FindAnyObjectByType<MonstermonUnlockedPanel>().PopOut(index);
            saveData.monstermon[index] = true;
            saveData.SaveGame();
        }
    }

    /// <summary>
    /// Requests the achievement from the Steamworks client and stores stats right away so the
    /// change is sent.
    /// </summary>
    public void SetAchievement(string achievement) {
        print("Unlocked achievement " + achievement);
        StatsAndAchievements.Client.SetAchievement(achievement);
        StatsAndAchievements.Client.StoreStats();
    }

    /// <summary>
    /// Picks the scene's starting room from startTime, with quest and Lua flags choosing alternates
    /// in a fixed priority. For example, RecessTime with StudyHall true returns Library even when
    /// FinalMorningTime has succeeded, because the StudyHall check comes first.
    /// </summary>
    private Room GetStartRoom() {

        switch(startTime) {
            
            case TimePeriod.BedroomTime:
                return Room.Bedroom;
            case TimePeriod.SchoolyardTime:
                return Room.Schoolyard;
            case TimePeriod.MorningTime:
                return Room.Classroom;

            case TimePeriod.LunchTime:
                if(QuestLog.GetQuestState("FinalMorningTime") == QuestState.Success)
                    return Room.Hallway;
                else
                    return Room.Cafeteria;

            case TimePeriod.RecessTime:
                if(DialogueLua.GetVariable("StudyHall").asBool)
                    return Room.Library;
                else if(QuestLog.GetQuestState("FinalMorningTime") == QuestState.Success)
                    return Room.Lab2;
                else
                    return Room.Playground;

            case TimePeriod.EndTime:
                if(DialogueLua.GetVariable("Player.StartLab").asBool)
                    return Room.Lab;
                else if(QuestLog.GetQuestState("FinalMorningTime") == QuestState.Success)
                    return Room.Lab3;
                else
                    return Room.Schoolyard;

            case TimePeriod.NuggetTime:
                return Room.NuggetCave;

            case TimePeriod.TrueEndTime:
                return Room.Schoolyard;

            default:
                return Room.None;
        }
    }

    /// <summary>
    /// Start runs after every Awake, so the first room is already active; this fades in, sets the
    /// data controller's time, player state and apple count, and rebuilds the path grid.
    /// </summary>
    private void Start() {
        ProCamera2DTransitionsFX.Instance.TransitionEnter();
        environmentDataController.SetCurrentTime(startTime);
        environmentDataController.SetPlayerState(PlayerState.Actionable, true);
        environmentDataController.SetCurrentApple(0);
        environmentTransitionEnd.RaiseEvent();
        pathFinder.UpdateGrid();

        // Records the real starting room for startTime, so a later ChangeTimePeriod(startTime)
        // returns here.
        startRooms.Add(startTime, GetCurrentRoom());

        if(PlayerPrefs.GetInt("ColorBlind") == 1)
            enableColorBlind.RaiseEvent();
        // TextFX counts as on when it was never set; zero amplitudes switch the wave and wiggle
        // text effects off.
        if(PlayerPrefs.GetInt("TextFX", 1) == 1) {
            wave.baseAmplitude = 0.5f;
            wiggle.baseAmplitude = 0.2f;
        } else {
            wave.baseAmplitude = 0f;
            wiggle.baseAmplitude = 0f;
        }
    }
    /// <summary>
    /// Tweens the camera's top limit to the given value over 0.5 s.
    /// </summary>
    public void OverrideCameraBoundries(float overrideValue) {
        DOTween.To(()=> triggerBoundaries.TopBoundary, x=> triggerBoundaries.TopBoundary = x, overrideValue, 0.5f);
    }

    public void OverrideBottomBoundaries(float overrideValue) {
        DOTween.To(()=> triggerBoundaries.BottomBoundary, x=> triggerBoundaries.BottomBoundary = x, overrideValue, 0.5f);
    }

    /// <summary>
    /// Tweens both limits back to the constants, e.g. the top from the 1.575 beanstalk value to
    /// 1.275.
    /// </summary>
    public void ResetCameraBoundaries() {
        OverrideCameraBoundries(topBoundary);
        OverrideBottomBoundaries(bottomBoundary);
    }

    public Room GetCurrentRoom() {
        return currentRoom.GetRoom();
    }

    /// <summary>
    /// Deactivates every room, which moves each to y=20, then activates the target and reports it
    /// to the data controller; an unregistered room throws here.
    /// </summary>
    private void SetActiveRoom(Room room) {
        foreach (EnvironmentRoom environmentRoom in rooms.Values) {
            environmentRoom.Deactivate();
        }
        currentRoom = rooms[room];
        // The room object may be inactive in the scene, and Activate only moves it and turns its
        // lights on.
        currentRoom.gameObject.SetActive(true);
        currentRoom.Activate();
        environmentDataController.SetCurrentRoom(rooms[room]);
    }

    /// <summary>
    /// Logs and returns null for an unregistered room, so callers that chain GetPlayerStartPoint on
    /// the result will throw.
    /// </summary>
    public EnvironmentRoom GetRoom(Room room) {
        if(rooms.ContainsKey(room))
            return rooms[room];
        Debug.LogError("Couldn't find room " + room.ToString());
        return null;
    }

    #region Change Room Code

    /// <summary>
    /// Enum.Parse is case-sensitive and throws on unknown names; the player spawns at the target's
    /// access point whose source room is the current room.
    /// </summary>
    public void ChangeRoom(string roomName) {
        Room room = (Room)Enum.Parse(typeof(Room), roomName);

        SetActiveAccessPoint(GetRoom(room).GetPlayerStartPoint(currentRoom.GetRoom()));
        ChangeRoom(room);
    }

    /// <summary>
    /// Expects "From To" separated by one space; e.g. "Hallway Classroom" enters Classroom at its
    /// access point from Hallway.
    /// </summary>
    public void ChangeRoomFromRoom(string roomNames) {
        string[] names = roomNames.Split(' ');
        Room fromRoom = (Room)Enum.Parse(typeof(Room), names[0]);
        Room toRoom = (Room)Enum.Parse(typeof(Room), names[1]);

        ChangeRoom(toRoom, fromRoom);
    }
    
    public void ChangeRoom(Room toRoom, Room fromRoom, UnityAction onArrive = null) {
        SetActiveAccessPoint(GetRoom(toRoom).GetPlayerStartPoint(fromRoom));
        ChangeRoom(toRoom, onArrive);
    }

    /// <summary>
    /// Vent entry. For Classroom, GrewBeanstalk decides the outcome: with it the player spawns at
    /// vent point 0 and is put on the beanstalk on arrival; without it the collider is turned off,
    /// PlayerVentMask is enabled, the player spawns at vent point 1 and falls on arrival. Other
    /// rooms use vent point 0 and turn the collider back on after arrival.
    /// </summary>
    public void ChangeRoomVent(string roomName) {
        Room room = (Room)Enum.Parse(typeof(Room), roomName);
        
        if(roomName == "Classroom") {

            bool beanstalk = DialogueLua.GetVariable("Env.GrewBeanstalk").asBool;
            if(beanstalk) {
                SetActiveAccessPoint(GetRoom(room).GetPlayerStartPointVent());
            }
            else {
                playerController.SetCollider2D(false);
                playerController.SetMaskInteraction(true);
                GameObject.Find("PlayerVentMask").GetComponent<SpriteMask>().enabled = true;
                SetActiveAccessPoint(GetRoom(room).GetPlayerStartPointVent(1));
            }


            ChangeRoom(room, () => {
                if(beanstalk) {
                    playerController.SetOnBeanstalk();
                    playerController.SetCollider2D(true);
                    // Raises the camera's top limit above the default 1.275; ResetCameraBoundaries
                    // restores it.
                    OverrideCameraBoundries(1.575f);
                }
                else
                    playerController.FallOffBeanstalk();
            });
        } else {
            // Entering the nurse office by vent sets the nurse's status to Vent, but only when her
            // status is still None.
            if(roomName == "NurseOffice") {
                if(NPCManager.Instance.GetNPC("Nurse").GetCurrentNPCStatus() == "None")
                    NPCManager.Instance.GetNPC("Nurse").UpdateNPCStatus("Vent");
            }

            SetActiveAccessPoint(GetRoom(room).GetPlayerStartPointVent());

            ChangeRoom(room, () => {
                playerController.SetCollider2D(true);
            });
        }
    }

    /// <summary>
    /// These overloads choose the spawn point by both source room and access ID; when nothing
    /// matches, the room's first access point is used.
    /// </summary>
    public void ChangeRoomFromID(Room room, int id = 0, UnityAction onArrive = null) {
        SetActiveAccessPoint(GetRoom(room).GetPlayerStartPoint(currentRoom.GetRoom(), id));
        ChangeRoom(room, onArrive, true);
    }

    /// <summary>
    /// Parses "Room id", e.g. "Hallway 1" means access ID 1 from the current room; int.Parse throws
    /// if the second word is missing or not a number.
    /// </summary>
    public void ChangeRoomFromID(string roomAndId) {
        int id = int.Parse(roomAndId.Split(' ')[1]);
        Room room = (Room)Enum.Parse(typeof(Room), roomAndId.Split(' ')[0]);

        SetActiveAccessPoint(GetRoom(room).GetPlayerStartPoint(currentRoom.GetRoom(), id));
        ChangeRoom(room);
    }

    public void ChangeRoomFromID(string roomAndId, UnityAction onArrive = null) {
        int id = int.Parse(roomAndId.Split(' ')[1]);
        Room room = (Room)Enum.Parse(typeof(Room), roomAndId.Split(' ')[0]);

        SetActiveAccessPoint(GetRoom(room).GetPlayerStartPoint(currentRoom.GetRoom(), id));
        ChangeRoom(room, onArrive, true);
    }

    /// <summary>
    /// Shared entry for room changes: if no spawn point is pending, it takes the one from the
    /// current room, then starts the transition timed to the camera fade duration.
    /// </summary>
    public void ChangeRoom(Room room, UnityAction onArrive = null, bool setAccessPoint = false) {
        if(activeAccessPoint == null)
            SetActiveAccessPoint(GetRoom(room).GetPlayerStartPoint(currentRoom.GetRoom()));
        environmentTransitionStart.RaiseEvent();
        StartCoroutine(WaitForRoomTransition(room, onArrive, ProCamera2DTransitionsFX.Instance.DurationEnter));
    }

    public void SetActiveAccessPoint(Transform accessPoint) {
        activeAccessPoint = accessPoint;
    }

    /// <summary>
    /// Total time is twice delay. First it locks the player, fades out and holds a wait. After
    /// delay it swaps rooms, waits one frame, activates the new room, places the player, runs
    /// onArrive, refocuses the camera and fades in. After a second delay it restores control,
    /// rebuilds the grid and releases the wait.
    /// </summary>
    IEnumerator WaitForRoomTransition(Room room, UnityAction onArrive, float delay) {

        environmentDataController.SetPlayerState(PlayerState.Transitioning, false);
        ProCamera2DTransitionsFX.Instance.TransitionExit();
        environmentDataController.AddWait();

        // Music fades during the fade-out whenever the Lab is entered or left.
        if(room == Room.Lab || currentRoom.GetRoom() == Room.Lab)
            SFXManager.instance.FadeOutMusic(delay, "None");

        yield return new WaitForSeconds(delay);

        currentRoom.Deactivate();
        currentRoom = GetRoom(room);

        yield return null;


        currentRoom.Activate();
        if(activeAccessPoint != null) {
            playerController.SetPosition(activeAccessPoint.position);
            SetActiveAccessPoint(null);
        } else {
            // With no pending spawn point, the player goes to the access point from Bedroom with
            // ID 0, or to the room's first access point if none matches.
            playerController.SetPosition(currentRoom.GetPlayerStartPoint(Room.Bedroom, 0).position);
        }
        playerController.ResetAnimator();

        // Runs after the player is placed but before the room is reported and the fade-in starts.
        if(onArrive != null)
            onArrive();

        environmentDataController.SetCurrentRoom(currentRoom);
        playerController.SetPlayerAsCameraTarget();
        ProCamera2DTransitionsFX.Instance.TransitionEnter();

        // Lab requests its own theme, Lab2 and Lab3 request nothing, and every other room requests
        // the main theme.
        if (room == Room.Lab)
        {
            SFXManager.instance.PlayMusicTrack("LabTheme", 0.5f, 1f);
        }
        else if (room != Room.Lab2 && room != Room.Lab3)
        {
            SFXManager.instance.PlayMusicTrack("KG3ThemeNew", 0.5f, 1f);
        }

        yield return new WaitForSeconds(delay);

        // Control returns only after the fade-in delay, and the grid is then rebuilt for the newly
        // active room.
        environmentDataController.SetPlayerState(PlayerState.Actionable, true);

        pathFinder.UpdateGrid();

        environmentDataController.RemoveWait();

        environmentTransitionEnd.RaiseEvent();
    }

    /// <summary>
    /// Runs action after one fade duration, fades in, and after another duration releases the wait
    /// and makes the player actionable; it starts no fade-out of its own.
    /// </summary>
    IEnumerator WaitForTransition(UnityAction action) {
        environmentDataController.AddWait();
        yield return new WaitForSeconds(ProCamera2DTransitionsFX.Instance.DurationEnter);
        action();
        ProCamera2DTransitionsFX.Instance.TransitionEnter();
        yield return new WaitForSeconds(ProCamera2DTransitionsFX.Instance.DurationEnter);
        environmentDataController.RemoveWait();
        environmentDataController.SetPlayerState(PlayerState.Actionable, false);
    }

    #endregion

    public void QuitToMenu() {
        StartCoroutine(DelayQuit());
    }

    /// <summary>
    /// Holds a wait while the screen and music fade. After 0.75 s it resets the dialogue database,
    /// then loads TitleScreen.
    /// </summary>
    IEnumerator DelayQuit() {
        environmentDataController.AddWait();
        ProCamera2DTransitionsFX.Instance.TransitionExit();
        SFXManager.instance.FadeOutMusic(ProCamera2DTransitionsFX.Instance.DurationEnter, "None");
        yield return new WaitForSeconds(0.75f);
        DialogueManager.instance.ResetDatabase();
        environmentDataController.RemoveWait();
        SceneManager.LoadScene("TitleScreen");
    }

    /// <summary>
    /// Reparents the NPC under the target room's NPC container; an unregistered room throws.
    /// </summary>
    public void MoveNPCToRoom(Transform npc, Room room, Vector2 position) {
        rooms[room].SetNPCToRoom(npc, position);
    }
    
    /// <summary>
    /// Expects "Time Room", e.g. "LunchTime Cafeteria"; both words must match enum member names
    /// exactly.
    /// </summary>
    public void ChangeTimePeriod(string timeAndRoom) {
        string[] names = timeAndRoom.Split(" ");
        TimePeriod time = (TimePeriod)Enum.Parse(typeof(TimePeriod), names[0]);
        Room room = (Room)Enum.Parse(typeof(Room), names[1]);

        ChangeTimePeriod(time, room);
    }

    /// <summary>
    /// Re-enters the current time period at the room recorded for it.
    /// </summary>
    public void ChangeTimePeriod() {

        ChangeTimePeriod(environmentDataController.GetCurrentTime());
    }

    /// <summary>
    /// Records room as this period's start room, then transitions there. The new time is set in
    /// onArrive, after the room swap, so the data controller only gets it once the player is in the
    /// new room.
    /// </summary>
    public void ChangeTimePeriod(TimePeriod timePeriod, Room room) {

        // Adds the entry for a period seen for the first time and overwrites it for one already
        // recorded.
        if(!startRooms.ContainsKey(timePeriod))
            startRooms.Add(timePeriod, room);
        else 
            startRooms[timePeriod] = room;


        StartCoroutine(WaitForRoomTransition(room, ()=>
        {
            playerController.SetCollider2D(true);
            // Schoolyard at SchoolyardTime requests the main theme with the lower arguments, while
            // Nugget and Bedroom times fade the music out.
            if(currentRoom.GetRoom() == Room.Schoolyard && timePeriod == TimePeriod.SchoolyardTime)
                SFXManager.instance.PlayMusicTrack("KG3ThemeNew", 0.25f, 0.5f);
            else if(timePeriod == TimePeriod.NuggetTime || timePeriod == TimePeriod.BedroomTime)
                SFXManager.instance.FadeOutMusic(0.5f, "None");

            environmentDataController.SetCurrentTime(timePeriod);
        }, ProCamera2DTransitionsFX.Instance.DurationEnter));
    }

    

    /// <summary>
    /// Throws KeyNotFoundException for a period that was never recorded.
    /// </summary>
    public void ChangeTimePeriod(TimePeriod timePeriod) {
        ChangeTimePeriod(timePeriod, startRooms[timePeriod]);
    }

    /// <summary>
    /// Goes back to startTime in the start room computed from the current quest state; startRooms
    /// is left unchanged.
    /// </summary>
    public void ChangeTimePeriodQS() {
        TimePeriod time = startTime;
        Room room = GetStartRoom();

        StartCoroutine(WaitForRoomTransition(room, ()=>
        {
            environmentDataController.SetCurrentTime(time);
        }, ProCamera2DTransitionsFX.Instance.DurationEnter));
    }

    public void RestartRoom() {

    }

    /// <summary>
    /// Forwards to the pathfinder; nearPoint is passed through unchanged.
    /// </summary>
    public Vector3[] GetPath(Vector3 startpos, Vector3 endpos, bool nearPoint = false) {
        return pathFinder.GetPath(startpos, endpos, nearPoint);
    }

    /// <summary>
    /// Queues a Hallway start event that makes Stevie speak if he is in the hallway at
    /// SchoolyardTime, then enters the hallway at access ID 1 and sets portrait 8 on arrival.
    /// </summary>
    public void ClimbThroughFrontWindow() {
        environmentDataController.AddStartEvent(()=> {
            if(NPCManager.Instance.GetNPC("Stevie").GetMyRoom() == Room.Hallway && environmentDataController.GetCurrentTime() == TimePeriod.SchoolyardTime)
                NPCManager.Instance.GetNPC("Stevie").FireDialogue("InspectingWindow");
        }, Room.Hallway, 0);
        ChangeRoomFromID("Hallway 1", ()=>playerController.SetPortraitIndex(8));
    }

    /// <summary>
    /// Queues an empty Hallway start event, then enters the Schoolyard at access ID 1.
    /// </summary>
    public void ClimbThroughFrontWindowFromHallway() {
        environmentDataController.AddStartEvent(()=> {
        }, Room.Hallway, 0);
        ChangeRoomFromID("Schoolyard 1");
    }

    /// <summary>
    /// Public hook for rebuilding the path grid outside a transition.
    /// </summary>
    public void RefreshGrid() {
        pathFinder.UpdateGrid();
    }
}
