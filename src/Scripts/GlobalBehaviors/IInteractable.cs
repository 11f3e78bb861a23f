/// <summary>
/// Something that can be interacted with and reports whether it is an NPC.
/// </summary>
public interface IInteractable
{
    bool IsNPC();
}
