/*
 * Represents one room of the level. It knows its Room value and its AccessPoint children, where
 * the player can enter, and it shows or hides itself by moving between the origin and y=20 while
 * switching its child lights on or off. EnvironmentManager activates one room at a time and asks
 * it for spawn transforms by source room, vent flag and access ID.
 */
using Sirenix.OdinInspector;
using UnityEngine;

public class EnvironmentRoom : SerializedMonoBehaviour
{
    [SerializeField]
    private Room room;
    private AccessPoint[] accessPoints;

    [SerializeField]
    private bool activeRoom;

    [SerializeField]
    private Transform npcs;
    

    /// <summary>
    /// Moves every room to y=20 and this one to the origin, without touching the lights or
    /// activeRoom.
    /// </summary>
    private void SetAsActiveRoom() {
        foreach(EnvironmentRoom environmentRoom in FindObjectsOfType<EnvironmentRoom>()) {
            environmentRoom.transform.position = new Vector3(0, 20, 0);
        }

        transform.position = Vector3.zero;
    }

    public bool IsActive() {
        return activeRoom;
    }

    private void Awake() {
        // Access points are cached once; GetComponentsInChildren skips inactive children here, and
        // children added later are never seen.
        accessPoints = GetComponentsInChildren<AccessPoint>();
    }

    public Room GetRoom() {
        return room;
    }

    public Transform GetPlayerStartPoint(Room previousRoom) {
        foreach (AccessPoint accessPoint in accessPoints) {
            if(accessPoint.fromRoom == previousRoom) {
                return accessPoint.transform;
            }
        }
        print("no access point " + previousRoom.ToString());
        return null;
    }

    public Transform GetPlayerStartPointVent() {
        return GetPlayerStartPointVent(0);
    }

    public Transform GetPlayerStartPointVent(int id) {
        foreach (AccessPoint accessPoint in accessPoints) {
            if(accessPoint.fromVent && accessPoint.accessID == id) {
                return accessPoint.transform;
            }
        }
        return null;
    }

    /// <summary>
    /// A match needs both the source room and the ID; otherwise the first access point is returned,
    /// which throws if the room has none.
    /// </summary>
    public Transform GetPlayerStartPoint(Room previousRoom, int id) {
        foreach (AccessPoint accessPoint in accessPoints) {
            if(accessPoint.fromRoom == previousRoom && accessPoint.accessID == id) {
                if(id != 0)
                    print(accessPoint.transform.name);
                return accessPoint.transform;
            }
        }
        return accessPoints[0].transform;
    }

    public void Deactivate() {
        transform.position = new Vector3(0, 20, 0);
        activeRoom = false;
        SetLights(false);
    }

    public void Activate() {
        activeRoom = true;
        transform.position = new Vector3(0, 0, 0);
        SetLights(true);

        if(room == Room.Lab) {
            EnvironmentManager.Instance.SetAchievement("EnterLab");
        }
    }

    void SetLights(bool on) {
        foreach (Light light in GetComponentsInChildren<Light>()) {
            light.enabled = on;
        }
    }

    public void SetNPCToRoom(Transform npc, Vector2 position) {
        npc.parent = npcs;
        npc.localPosition = position;
    }

    public Transform GetNPCTransform() {
        return npcs;
    }
}
