// Part of the "Kindergarten3" scene (see Kindergarten3Scene.cs).
public static class K3PropsA
{
    public static void Build()
    {
    }
}
