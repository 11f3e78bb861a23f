// Registers a builder for each scene that the game loads by name and creates the boot scene, as Unity's first scene.
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Boot
{
    public static void Start()
    {
        SceneManager.AddBuilder("TitleScreen", TitleScreenScene.Build);
        SceneManager.AddBuilder("Kindergarten3", K3.Build);
        SceneManager.AddBuilder("CreditsScene", CreditsSceneBuilder.Build);
        new GameObject("BootStrapper").AddComponent<BootStrapper>();
        Engine.Frame();
    }
}
