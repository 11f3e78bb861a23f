/*
 * Declares an NPC type that adds no members to the NPCBehavior it inherits.
 */
using UnityEngine.Events;

public class Billy : NPCBehavior
{
}
