/*
 * Holds a source room, an access number and a vent flag for other scripts to read.
 */
using UnityEngine;

public class AccessPoint : MonoBehaviour
{
    public Room fromRoom;
    public int accessID;
    public bool fromVent;
}
