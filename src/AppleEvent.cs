/*
 * Pairs an apple icon with per-room actions. Invoking it always fires the general action first,
 * then the first room event whose room matches, or the inactive action when none matches.
 * Instances sort by an assigned priority, lowest first, through CompareTo. RoomEvent wraps one
 * room and the UnityEvent to fire there.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

[System.Serializable]
public class AppleEvent : IKindergartenEvent, System.IComparable<AppleEvent>
{
    [SerializeField]
    private string EventID;
    
    public List<RoomEvent> roomEvents;
    [SerializeField]
    private Sprite appleIcon;
    [SerializeField]
    private UnityEvent generalAction;


    [SerializeField]
    private UnityEvent inactiveEvent;

    [SerializeField]
    private Sprite inactiveIcon;

    private int priority;

    public void SetPriority(int priority)
    {
        this.priority = priority;   
    }
    public int GetPriority() 
    { return priority; }
    /// <summary>
    /// Orders by ascending priority: with priorities 2 and 5, the one at 2 returns -1 against the
    /// other, so a sorted list puts it first.
    /// </summary>
    public int CompareTo(AppleEvent other)
    {
        if (other.GetPriority() < priority)
            return 1;
        else if (other.GetPriority() > priority)
            return -1;
        return 0;
    }
    public AppleEvent()
    {
        roomEvents = new List<RoomEvent>();
    }
    public AppleEvent(RoomEvent roomEvent, Sprite icon = null)
    {
        roomEvents = new List<RoomEvent>() { roomEvent };
        appleIcon = icon;
    }
    public void AddRoomEvent(RoomEvent roomEvent)
    {
        roomEvents.Add(roomEvent);
    }
    /// <summary>
    /// Returns true when a room event ran. Only the first match runs, even if several entries list
    /// the same room, and the inactive action runs only when the loop finds no match.
    /// </summary>
    public bool InvokeEvent(Room room)
    {
        generalAction.Invoke();

        foreach(RoomEvent aRoomEvent in roomEvents)
        {
            if(aRoomEvent.GetRoom() == room)
            {
                aRoomEvent.InvokeEvent();
                return true;
            }
        }

        inactiveEvent.Invoke();
        return false;
    }
    public Sprite GetAppleIcon() { return appleIcon; }
    public Sprite GetInactiveAppleIcon() { return inactiveIcon; }
    public string GetEventID()
    {
        return EventID;
    }
}

[System.Serializable]
public class RoomEvent
{
    [SerializeField]
    private Room activeRoom;
    [SerializeField]
    private UnityEvent eventAction;

    /// <summary>
    /// Builds a fresh UnityEvent that holds just the given listener, so room events made in code
    /// need no serialized event data.
    /// </summary>
    public RoomEvent(Room room, UnityAction action, bool os = true)
    {
        activeRoom = room;
        eventAction = new UnityEvent();
        eventAction.AddListener(action);
    }
    public void InvokeEvent()
    {
        eventAction.Invoke();
    }
    public Room GetRoom() { return activeRoom; }
}
