/*
 * Locks this NPC's facing direction on each time-period update, skipping the base handler.
 */
using UnityEngine;

public class RegisMonsterNPC : NPCBehavior
{
    public override void OnTimePeriodUpdated()
    {
        SetLockDirection(true);
    }
}
