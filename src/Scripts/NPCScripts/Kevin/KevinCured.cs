/// <summary>
/// After each base time-period update, parks this NPC at position (0, 20).
/// </summary>
public class KevinCured : NPCBehavior
{
    public override void OnTimePeriodUpdated()
    {
        base.OnTimePeriodUpdated();
        SetPosition(new UnityEngine.Vector2(0, 20));
    }
}
