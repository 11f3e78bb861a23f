using System.Collections.Generic;
using UnityEngine;
using PixelCrushers.DialogueSystem;
using PixelCrushers;

[CreateAssetMenu(menuName = "ScriptableObjects/Data/Environment Data Controller")]
public class EnvironmentDataController : ScriptableObject
{
    //Apple index [0,5) and Location [Listed in Rooms.cs]
    private Apple[] apples = new Apple[5];


    //Need to keep track of what room we are in and also what the current TimePeriod is we are in
    [SerializeField] private VoidEventChannel eatApple;
    [SerializeField] private VoidEventChannel environmentTransitionEnd;
    public VoidEventChannel playerStateUpdated;
    public VoidEventChannel timePeriodUpdated;
    [SerializeField] private VoidEventChannel waitStarted; //Fired first time Wait is added.
    [SerializeField] private VoidEventChannel waitEnded; //Fired last time Wait is removed.
    [SerializeField] private VoidEventChannel appleIconUpdated;
    private EnvironmentRoom currentRoom;
    private TimePeriod currentTime;
    [SerializeField] private int currentApple;
    private bool isFastForwarding;


   
    public void SetFastForward(bool fastForward)
    {
        isFastForwarding = fastForward;
    }
    public bool GetFastForward()
    {
        return isFastForwarding;
    }
    public void TestOnclose()
    {
        Debug.Log("started type");
    }

    /*
     * Reads through the queue of events in CurrentApple and invokes the events.
     * Current apple is incremented when an apple is eaten.
     */
    private Dictionary<Room, List<StartEvent>> startEvents;
    private List<AppleEvent> queuedEvents;
    private PlayerState playerState;
    private PlayerState previousPlayerState;
    private bool runningStartEvents;
    /// <summary>
    /// After OnEnable or a reset this is -1, so the first AddWait only brings it to 0. That call
    /// neither raises waitStarted nor makes GetWaiting true. After a time period reset it starts at
    /// 0.
    /// </summary>
    private int waiting; //This functionality is for objects to declare that they need to be waited on. Used with the dialogue king.
    private bool initialLoad; //Can be more reliably used to tell the game when to begin loading.

    /*
     * StartEvent stores some information on when a start event will play and the action it should perform.
     */
    private class StartEvent : System.IComparable<StartEvent>
    {
        public UnityEngine.Events.UnityAction action;
        public int priority;

        public StartEvent(UnityEngine.Events.UnityAction action, int priority)
        {
            this.action = action;
            this.priority = priority;
        }

        /// <summary>
        /// Sorts by ascending priority, so a lower number runs first. List.Sort is not stable, so
        /// equal priorities have no set order.
        /// </summary>
        public int CompareTo(StartEvent other)
        {
            if (other.priority < priority)
            {
                return 1;
            }
            else if (other.priority > priority)
            {
                return -1;
            }
            else
            {
                return 0;
            }
        }
    }

    /*
     * Apple class containes a queue of AppleEvent.
     * Each Apple Event is an event that represents something the player and eaten.
     * Each Apple has all the AppleEvents it possess queued.
     */
    public class Apple 
    {
        public Apple()
        {
            events = new List<AppleEvent>();
        }

        private List<AppleEvent> events;

        /// <summary>
        /// Sorting on every add keeps events in AppleEvent order. AppleEvent must be comparable or
        /// Sort throws.
        /// </summary>
        public void AddEvent(AppleEvent appleEvent)
        {
            events.Add(appleEvent);
            events.Sort();
        }

        //Identical to unsubscribe event
        public void ClearEvents()
        {
            events.Clear();
        }

        public void RemoveEvent(string id)
        {
            // Only the first event with this id is removed. Returning at once also keeps the
            // foreach from continuing over a changed list.
            foreach (AppleEvent appleEvent in events)
            {
                if(appleEvent.GetEventID() == id)
                {
                    events.Remove(appleEvent);
                    return;
                }
            }
        }

        /// <summary>
        /// Events are checked in sorted order. An earlier event's inactive icon therefore wins over
        /// a later event that matches the room. Returns null when no event gives an icon.
        /// </summary>
        public Sprite GetCurrentIcon(Room room)
        {
            foreach(AppleEvent appleEvent in events)
            {
                foreach(RoomEvent re in appleEvent.roomEvents)
                {
                    if(re.GetRoom() == room)
                    {
                        return appleEvent.GetAppleIcon();
                    }
                }
                if (appleEvent.GetInactiveAppleIcon() != null)
                {
                    return appleEvent.GetInactiveAppleIcon();
                }
            }

            return null;
        }

        public void AddEventsToQueue(List<AppleEvent> queue)
        {
            // Only the existing entries are sorted here. This apple's events are appended after
            // them unsorted, skipping any already queued, and the apple is left empty.
            queue.Sort();
            foreach(AppleEvent appleEvent in events)
            {
                if (!queue.Contains(appleEvent))
                {
                    queue.Add(appleEvent);
                }   
            }
            events.Clear();
        }
    }

    /*
     *Initializes variables and registers listeners.
     */
    private void OnEnable()
    {
        for(int i = 0; i < apples.Length; i++)
        {
            apples[i] = new Apple();
        }
        startEvents = new Dictionary<Room, List<StartEvent>>();
        queuedEvents = new List<AppleEvent>();
        runningStartEvents = false;
        waiting = -1;

        eatApple.OnEventRaised += EatApple;
        environmentTransitionEnd.OnEventRaised += RunStartEvents;

        initialLoad = true;
        //This function is necessary because when save system loads the data
        //several functions are called that need to know what the 
        //time period is. The initializeCurrentTime function can
        //only be called once even though it is necessary to reinitialize it
        //after save data is loading.
        SaveSystem.saveDataApplied += SetToInitialValuesForTimePeriod;
    }

    private void SetToInitialValuesForTimePeriod()
    {
        SetToInitialValuesForTimePeriod(currentTime);
    }

    /*
     * Resets apples and start and queued events and starts the loop over.
     */
    public void ResetToTitle()
    {
        for (int i = 0; i < apples.Length; i++)
        {
            apples[i] = new Apple();
        }

        startEvents = new Dictionary<Room, List<StartEvent>>();
        queuedEvents = new List<AppleEvent>();

        waiting = -1;
        currentTime = TimePeriod.None;
        currentApple = 0;

        queuedEvents.Clear();
        startEvents.Clear();
        runningStartEvents = false;
        ClearAppleEvents();
        initialLoad = true;
        // A Dead state is kept through this reset, since no override is passed.
        SetPlayerState(PlayerState.None);
    }
    /*
     * Resets all data to intialized data
     * Provides a soft reset for time and room
     */
    public void ResetToInit()
    {        
        for (int i = 0; i < apples.Length; i++)
        {
            apples[i] = new Apple();
        }

        startEvents = new Dictionary<Room, List<StartEvent>>();
        queuedEvents = new List<AppleEvent>();

        waiting = -1;
        currentTime = TimePeriod.None;
        currentApple = 0;

        queuedEvents.Clear();
        startEvents.Clear();
        runningStartEvents = false;
        ClearAppleEvents();
        initialLoad = true;
        SetPlayerState(PlayerState.None);
    }
    /*
     * Unregisters external references.
     */
    private void OnDisable()
    {
        eatApple.OnEventRaised -= EatApple;
        environmentTransitionEnd.OnEventRaised -= RunStartEvents;
        SaveSystem.saveDataApplied -= SetToInitialValuesForTimePeriod;
    }

    public void AddWait()
    {
        // Only the step from 0 to 1 raises waitStarted.
        waiting++;
        if (waiting == 1)
        {
            waitStarted.RaiseEvent();
        }
    }

    /*
     * Removes a wait. If remove wait drops waiting to 0 and player state is
     * actionable, we need to reassess what we should be doing.
     */
    public void RemoveWait()
    {
        // Extra calls are clamped at 0. At 0, each call raises playerStateUpdated and waitEnded
        // again.
        waiting--;
        if(waiting < 0)
        {
            waiting = 0;
        }
        if(waiting == 0)
        {
            if(playerState == PlayerState.Actionable)
            {
                CheckEventQueue();
            }
            playerStateUpdated.RaiseEvent();
            waitEnded.RaiseEvent();
        }
    }

    public bool GetWaiting()
    {
        return waiting > 0;
    }

    /*
     * Adds an apple event to the corresponding apple.
     */
    public void AddAppleEvent(int apple, AppleEvent appleEvent)
    {
        // A two-argument call binds to this overload rather than the one with the optional
        // priority, so the event's priority is left unchanged. The index must be 0 to 4.
        apples[apple].AddEvent(appleEvent);
        appleIconUpdated.RaiseEvent();
    }

    public void AddAppleEvent(int apple, AppleEvent appleEvent, int priority = 0)
    {
        Debug.Log("Added event " + appleEvent.GetEventID());
        appleEvent.SetPriority(priority);
        apples[apple].AddEvent(appleEvent);
        appleIconUpdated.RaiseEvent();
    }

    public void AddNextAppleEvent(AppleEvent appleEvent)
    {
        // currentApple reaches 5 after the fifth apple is eaten. Events added after that are
        // dropped with a log.
        if(currentApple < 5)
        {
            Debug.Log("Added next apple event" + appleEvent.GetEventID());
            AddAppleEvent(currentApple, appleEvent);
        }
        else
        {
            Debug.Log("Did not add next apple event because current apple is " + currentApple);
        }
    }

    public void AddNextAppleEventOffset(AppleEvent appleEvent, int offset)
    {
        // Out-of-range targets are dropped: currentApple 3 with offset 2 gives 5, so nothing is
        // added. There is no lower bound check.
        int index = offset + currentApple;
        if (index <= 4)
        {
            AddAppleEvent(index, appleEvent);
        }
    }
    public void AddNextAppleEvent(AppleEvent appleEvent, int plusIndex)
    {
        // Unlike the offset version, this clamps to the last apple: currentApple 3 plus 2 adds to
        // apple 4.
        AddAppleEvent(Mathf.Min(currentApple + plusIndex, 4), appleEvent);
    }

    public void RemoveAppleEvent(string id, int apple)
    {
        apples[apple].RemoveEvent(id);
        appleIconUpdated.RaiseEvent();
        for (int i = 0; i < queuedEvents.Count; i++)
        {
            if (queuedEvents[i].GetEventID() == id)
            {
                queuedEvents.RemoveAt(i);
                return;
            }
        }
    }

    public void RemoveAppleEvent(string id)
    {
        for (int i = 0; i < apples.Length; i++)
        {
            apples[i].RemoveEvent(id);
            // Raises appleIconUpdated once per apple, so five times per call.
            appleIconUpdated.RaiseEvent();
        }
        // Only the first queued event with the id is removed.
        for (int i = 0; i < queuedEvents.Count; i++)
        {
            if (queuedEvents[i].GetEventID() == id)
            {
                queuedEvents.RemoveAt(i);
                return;
            }
        }
    }

    /*
     * Add a start event to the dictionary of start events.
     */
    public void AddStartEvent(UnityEngine.Events.UnityAction action, Room room, int priority = 0)
    {
        if (!startEvents.ContainsKey(room))
        {
            startEvents.Add(room, new List<StartEvent>() { new StartEvent(action, priority) });
        }
        else
        {
            startEvents[room].Add(new StartEvent(action, priority));
        }
    }

    /*
     * Checks if the dictionary of start events has any pending events for the
     * active room. CurrentRoom is the room we are in. 
     */
    private bool RoomHasPendingStartEvents()
    {
        // currentRoom must be set before start events are checked or run.
        if (!startEvents.ContainsKey(currentRoom.GetRoom()))
        {
            return false;
        }
        return startEvents[currentRoom.GetRoom()].Count > 0;
    }

    /*
     * Should there be a big deal?
     * The set Apple should always be used when loading a game.
     * May want to override a function to handle setting an apple.
     */
    public void SetCurrentApple(int apple)
    {
        //Assume Current Apple is set defensively. If not the runEvent
        //will never register anything.
        currentApple = apple;
    }
    public int GetCurrentApple()
    {
        return currentApple;
    }

    //Runs the start events of the current room in order of priority.
    private void RunStartEvents()
    {
        // Each call runs one start event. It continues only while the player is actionable and
        // nothing is waiting; otherwise CheckEventQueue resumes the chain later.
        if (startEvents.ContainsKey(currentRoom.GetRoom()))
        {
            if (startEvents[currentRoom.GetRoom()].Count > 0)
            {
                startEvents[currentRoom.GetRoom()].Sort();
                // Set before the action runs, so a CheckEventQueue triggered in the meantime
                // resumes start events.
                runningStartEvents = true;
                startEvents[currentRoom.GetRoom()][0].action();
                startEvents[currentRoom.GetRoom()].RemoveAt(0);
                if (playerState == PlayerState.Actionable && !GetWaiting())
                {
                    RunStartEvents();
                }
            }
            else
            {
                runningStartEvents = false;
                // An emptied list hands control back only when nothing is waiting. A room with no
                // entry becomes actionable even while waiting.
                if (!GetWaiting())
                {
                    SetPlayerState(PlayerState.Actionable);
                }
            }
        }
        else
        {
            runningStartEvents = false;
            SetPlayerState(PlayerState.Actionable);
        }
    }

    private void RunNextEvent()
    {
        // queuedEvents must not be empty when this is called.
        queuedEvents.Sort();

        bool startedTyping = queuedEvents[0].InvokeEvent(currentRoom.GetRoom());
        queuedEvents.RemoveAt(0);
        // If the last event returns true, the state is left unchanged, so whatever it started must
        // set the state later.
        if (queuedEvents.Count == 0 && !(startedTyping))
        {
            SetPlayerState(PlayerState.Actionable);
        }
        // Remaining apple events wait until the room's start events are done.
        if (queuedEvents.Count > 0 && playerState == PlayerState.Actionable
            && !GetWaiting() && !RoomHasPendingStartEvents())
        {
            RunNextEvent();
        }
    }

    private void EatApple()
    {
        //Add events to the queue.
        //Add events to the queue, then run the first event if the state isnt
        //cutscene.
        //Evaluation of what gets the cutscene state is a little weird because everything is setting it
        apples[currentApple].AddEventsToQueue(queuedEvents);
        // After the fifth apple this is 5. EatApple must not be raised again before a reset, since
        // apples only has indices 0 to 4.
        currentApple++;
        // The Lua variable Apples mirrors the count of apples eaten.
        DialogueLua.SetVariable("Apples", currentApple);

        if (GetPlayerState() == PlayerState.Actionable && queuedEvents.Count > 0 && !GetWaiting())
        {
            RunNextEvent();
        }

    }

    /*
     * Function used to load game time or start new time.
     * Loading games happens outside of the OnEnable hook because
     * we want to reload data from the save system after player decides to 
     * reset.
     */
    public void SetCurrentTime(TimePeriod timePeriod)
    {
        //Save to 0 if loading from beginning or 1 if loading from second.
        int slotToSaveOrLoadTo = (int)timePeriod - 1;
        // Moving to a later period saves into that period's slot and resets. The same or an
        // earlier period loads its slot instead. Example: with (int)currentTime 1 and
        // (int)timePeriod 2, the slot is 1 > 0, so it saves.
        if (!initialLoad)
        {
            if (slotToSaveOrLoadTo > (int)currentTime - 1)
            {
                SaveSystem.SaveToSlot(slotToSaveOrLoadTo);
                SetToInitialValuesForTimePeriod(timePeriod);
            }
            else
            {
                // Set before loading so the saveDataApplied handler, which resets using
                // currentTime, applies the target period.
                currentTime = timePeriod;
                SaveSystem.LoadFromSlot(slotToSaveOrLoadTo);
            }
        }

        /* 
         * InitialLoad is primarily to determine that when the time
         * is going to be set if we want to save the game or not.
         * If we are loading the game for the first time. Then no
         * need to save the game because we haven't reset yet.
         */ 
        else
        {
            // The first call never loads. It saves the fresh state into the slot, then resets.
            initialLoad = false;
            SaveSystem.SaveToSlot(slotToSaveOrLoadTo);
            SetToInitialValuesForTimePeriod(timePeriod);
        }
    }

    /*
     * Function used to reinitialize apples and start and queued events
     * by new time.
     */
    private void SetToInitialValuesForTimePeriod(TimePeriod timePeriod)
    {
        // Set to 0 rather than -1, so the first AddWait after this raises waitStarted.
        waiting = 0;
        currentTime = timePeriod;
        currentApple = 0;
        queuedEvents.Clear();
        startEvents.Clear();
        runningStartEvents = false;
        DialogueLua.SetVariable("TimePeriod", (int)timePeriod);
        DialogueLua.SetVariable("Apples", currentApple);
        ClearAppleEvents();
        timePeriodUpdated.RaiseEvent();
    }
    /*
     * Used for initializing clearing all apple events to get rid of 
     * any events kept in memory such as when we fast forward time.
     */
    private void ClearAppleEvents()
    {
        for (int i = 0; i < apples.Length; i++)
        {
            apples[i].ClearEvents();
        }
    }

    /*
     * Loads the quick save file 
     */
    public void LoadFromQuickSave()
    {
        // Slot 9 holds the quick save. This method itself leaves apple events, waiting and
        // runningStartEvents as they are.
        SaveSystem.LoadFromSlot(9);
        currentApple = 0;
        queuedEvents.Clear();
        startEvents.Clear();
        DialogueLua.SetVariable("Apples", currentApple);
        timePeriodUpdated.RaiseEvent();
    }

    /*
     * Quicksaves to the global saves.
     */
    public void SaveToQuickSave()
    {
        SaveSystem.SaveToSlot(9);
    }

    public TimePeriod GetCurrentTime()
    {
        return currentTime;
    }

    public void InitializeCurrentTime(TimePeriod timePeriod)
    {
        // Sets the time only: no save, load or reset, and initialLoad is unchanged.
        currentTime = timePeriod;
    }

    public void SetCurrentRoom(EnvironmentRoom environmentRoom)
    {
        currentRoom = environmentRoom;
        // environmentRoom must not be null.
        DialogueLua.SetVariable("CurrentLocation", currentRoom.GetRoom().ToString());
        appleIconUpdated.RaiseEvent();
    }

    public EnvironmentRoom GetCurrentRoom()
    {
        return currentRoom;
    }

    /*
     * Sets the player state. Some states cannot be overriden such
     * as if the player dies.
     */
    public void SetPlayerState(PlayerState state, bool forceOverride = false)
    {
        // Dead stays in place until a forced override.
        if(playerState == PlayerState.Dead && !forceOverride)
        {
            return;
        }
        if(state == PlayerState.Actionable && !GetWaiting())
        {
            //If we are actionable and there was something in the queue
            //we dont want to update the player state. We also dont need
            //to announce that this has changed.
            if(CheckEventQueue())
            {
                return;
            }
        }
        if (playerState != state)
        {
            // previousPlayerState only changes on a real change, so RevertPlayerState toggles
            // between the last two states.
            previousPlayerState = playerState;
            playerState = state;
            playerStateUpdated.RaiseEvent();
        }
    }

    private bool CheckEventQueue()
    {
        //Works out the player state in case theres stuff queued up. Rechecks
        //to see if anything is up.
        if (queuedEvents.Count > 0)
        {
            RunNextEvent();
            return true;
        }
        else if (runningStartEvents)
        {
            RunStartEvents();
            return true;
        }

        return false;
    }

    public void RevertPlayerState()
    {
        SetPlayerState(previousPlayerState);
    }

    public void SetPaused()
    {
        SetPlayerState(PlayerState.Paused);
    }

    public PlayerState GetPlayerState()
    {
        return playerState;
    }

    public Sprite[] CurrentAppleSprites()
    {
        // Entries are null for apples with no icon. The current room must be set.
        Sprite[] icons = new Sprite[5];
        for (int i = 0; i < 5; i++)
        {
            icons[i] = apples[i].GetCurrentIcon(currentRoom.GetRoom());
        }
        return icons;
    }

    //Holds a fresh set of apples.
    public class TimePeriodApples
    {
        public EnvironmentDataController.Apple[] apples;
        public TimePeriodApples()
        {
            apples = new EnvironmentDataController.Apple[5];

            for (int i = 0; i < apples.Length; i++)
            {
                apples[i] = new EnvironmentDataController.Apple();
            }
        }
    }
}
