public interface IKindergartenEvent
{
    bool InvokeEvent(Room r);
}
