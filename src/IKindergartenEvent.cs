/// <summary>
/// Something that runs as an event against a room and gives back a bool result.
/// </summary>
public interface IKindergartenEvent
{
    bool InvokeEvent(Room room);
}
