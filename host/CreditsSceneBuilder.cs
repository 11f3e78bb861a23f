// The "CreditsScene" scene: the credits roll, as the Unity scene holds it.
public static class CreditsSceneBuilder
{
    public static void Build()
    {
    }
}
