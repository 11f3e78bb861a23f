// The "CreditsScene" scene: the credits roll, as the Unity scene holds it.
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

/// <summary>
/// Build makes the whole credits scene and hands each piece to the one CreditsScene component under
/// a name, so every name string below must match what CreditsScene reads.
/// </summary>
public static class CreditsSceneBuilder
{
    // The characters that fall past the player, one every 4 s, in this order.
    static readonly string[] Falling = { "Monty", "Carla", "Austin", "Alice", "Emmy", "Cindy", "Felix", "Scippio", "Janitor", "Applegate", "Regis", "LindaKaiju", "Nugget" };

    public static void Build()
    {
        Kit.Sound(new[] { "KG1Title" }, new[] { "Thud", "LindaGrowl" });
        Kit.Add<Camera>("Main Camera");

        CreditsScene credits = Kit.Add<CreditsScene>("CreditsScene");
        credits.gameObject.AddComponent<PlayerInput>();
        Transform canvas = Kit.Add<Canvas>("Canvas").transform;
        Kit.Set(credits, "faderPanel", Kit.Add<Image>("Fader", canvas));
        RectTransform panel = Kit.Add<RectTransform>("CreditsPanel", canvas);
        Kit.Text("CreditsText", panel, "Kindergarten 3");
        Kit.Set(credits, "creditsPanel", panel);
        CanvasGroup logos = Kit.Add<CanvasGroup>("Logos", canvas);
        logos.alpha = 0f;
        Kit.Set(credits, "logos", logos);
        // Both end texts start as Color.clear, fully transparent, like the logos at alpha 0, so
        // nothing of the ending shows until it is faded in.
        foreach (string text in new[] { "thanksText", "continueText" })
        {
            TMP_Text t = Kit.Text(text, canvas, text == "thanksText" ? "Thanks for playing!" : "To be continued...");
            t.color = Color.clear;
            Kit.Set(credits, text, t);
        }

        Transform player = Kit.Obj("Player").transform;
        player.position = new Vector3(0f, 2f, 0f);
        Kit.Add<Animator>("PlayerRoot", player);
        Kit.Set(credits, "player", player);
        Transform[] npcs = new Transform[Falling.Length];
        for (int i = 0; i < npcs.Length; i++)
        {
            npcs[i] = Kit.Add<Animator>(Falling[i]).transform;
            // Characters alternate sides by index: even ones, such as Monty at 0, sit at x -0.5,
            // and odd ones, such as Carla at 1, sit at x 0.5. All of them start at y 2.5, half a
            // unit above the player at y 2.
            npcs[i].position = new Vector3(i % 2 == 0 ? -0.5f : 0.5f, 2.5f, 0f);
            Kit.Add<SpriteRenderer>("body", npcs[i]);
        }
        Kit.Set(credits, "npcs", npcs);
        // Davey rides Linda's head: his pivot is what rocks when she falls.
        Transform pivot = Kit.Obj("DaveyPivot", GameObject.Find("LindaKaiju").transform).transform;
        // This has to come after the loop, because GameObject.Find can only locate "LindaKaiju"
        // once the loop has created it, and the same holds for "Nugget" on the next line.
        Kit.Set(credits, "davey", Kit.Add<Animator>("Davey", pivot));
        Kit.Set(credits, "nuggetParticles", Kit.Add<ParticleSystem>("NuggetParticles", GameObject.Find("Nugget").transform));

        Kit.Set(credits, "bgRenderer", Kit.Add<SpriteRenderer>("Background"));
        Kit.Set(credits, "wallLeft", Kit.Add<SpriteRenderer>("WallLeft"));
        Kit.Set(credits, "wallRight", Kit.Add<SpriteRenderer>("WallRight"));
        Transform darkness = Kit.Add<SpriteRenderer>("Darkness").transform;
        // The darkness starts at y -3, well below the player and the characters.
        darkness.position = new Vector3(0f, -3f, 0f);
        Kit.Set(credits, "darkness", darkness);
        // Each pair is a name and its speed, passed to the credits component one at a time, for
        // example "creditsSpeed" with 40.
        foreach ((string field, float speed) in new[] { ("bgSpeed", 0.1f), ("wallSpeed", 0.2f), ("creditsSpeed", 40f), ("npcFallSpeed", 1.5f), ("darknessSpeed", 0.05f) })
            Kit.Set(credits, field, speed);
    }
}
