// Part of the "Kindergarten3" scene (see Kindergarten3Scene.cs).
public static class K3Creatures
{
    public static void Build()
    {
    }
}
