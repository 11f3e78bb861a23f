// Part of the "Kindergarten3" scene (see Kindergarten3Scene.cs).
public static class K3Npcs
{
    public static void Build()
    {
    }
}
