// The "TitleScreen" scene: the title screen's objects and their wiring, as the Unity scene holds them.
using Com.LuisPedroFonseca.ProCamera2D;
using PixelCrushers;
using TextFx;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UIPanel = PixelCrushers.Wrappers.UIPanel;

public static class TitleScreenScene
{
    /// <summary>
    /// Builds the whole scene in one pass: every object comes from Kit, and the controller, file
    /// cards and kids receive their parts through Kit.Set by serialized field name, not through
    /// code on those classes.
    /// </summary>
    public static void Build()
    {
        Kit.Add<EventSystem>("EventSystem");
        Kit.Sound(new[] { "TitleScreen" }, new[] { "Yay" });
        Camera cam = Kit.Add<Camera>("Main Camera");
        cam.gameObject.AddComponent<ProCamera2DTransitionsFX>();

        TitleScreenController title = Kit.Add<TitleScreenController>("TitleScreenController");
        // One TextTable, read from Data/UITable.json under Application.dataPath, is shared by the
        // controller and all three file cards.
        TextTable uiTable = TextTable.Load("UITable.json");
        Kit.Set(title, "uiTable", uiTable);
        Kit.Set(title, "sceneCam", cam.transform);
        Kit.Set(title, "environments", new[] { Kit.Obj("Environment1").transform, Kit.Obj("Environment2").transform });

        Transform canvas = Kit.Add<Canvas>("Canvas").transform;
        Kit.Set(title, "faderPanel", Kit.Add<Image>("Fader", canvas));
        Kit.Set(title, "titleText", Kit.Add<TextFxUGUI>("TitleText", canvas));
        Kit.Set(title, "logo", Kit.Add<Image>("Logo", canvas));
        Kit.Set(title, "montyAnim", Kit.Add<Animator>("Monty"));
        Kit.Set(title, "nuggetAnim", Kit.Add<Animator>("Nugget"));
        foreach (string kid in new[] { "Kid1", "Kid2" })
        {
            TitleNPCBehavior npc = Kit.Add<TitleNPCBehavior>(kid);
            Kit.Set(npc, "animator", npc.gameObject.AddComponent<Animator>());
        }

        // Each panel is created inactive, so it stays hidden until the controller opens it; its
        // buttons are children, so they hide with it.
        UIPanel mainMenu = Kit.Obj("MainMenuPanel", canvas, false).AddComponent<UIPanel>();
        Button play = Kit.Button("PlayButton", mainMenu.transform, title.OpenFileSelect);
        Kit.Button("QuitButton", mainMenu.transform, title.QuitGame);
        mainMenu.firstSelected = play.gameObject;
        Kit.Set(title, "mainMenuPanel", mainMenu);
        Kit.Set(title, "playButton", play);

        UIPanel fileSelect = Kit.Obj("FileSelectPanel", canvas, false).AddComponent<UIPanel>();
        UIFile[] files = new UIFile[3];
        TMP_Text[] fileTexts = new TMP_Text[3];
        for (int i = 0; i < 3; i++)
        {
            // A copy is needed on each pass because all the lambdas share the for variable:
            // without it, every card would call SetActiveFile(3) after the loop instead of 0, 1
            // and 2.
            int file = i;
            Button card = Kit.Button("File" + (i + 1), fileSelect.transform, () => title.SetActiveFile(file));
            files[i] = card.gameObject.AddComponent<UIFile>();
            // Labels count from 1, while the index passed to SetActiveFile counts from 0, so File1
            // shows "File 1" and selects file 0.
            fileTexts[i] = Kit.Text("FileText", card.transform, "File " + (i + 1));
            BuildFileCard(files[i], uiTable);
        }
        fileSelect.firstSelected = files[0].gameObject;
        Kit.Set(title, "eraseButton", Kit.Button("EraseButton", fileSelect.transform, () => title.SetErasing(true)));
        Kit.Button("BackButton", fileSelect.transform, title.FileSelectBackButton);
        Kit.Set(title, "fileSelectPanel", fileSelect);
        Kit.Set(title, "uiFiles", files);
        Kit.Set(title, "fileTexts", fileTexts);

        UIPanel areYouSure = Kit.Obj("AreYouSurePanel", canvas, false).AddComponent<UIPanel>();
        Kit.Set(title, "areYouSureText", Kit.Text("AreYouSureText", areYouSure.transform));
        // No returns to the file select with the same handler as Play, and focus starts on No
        // rather than on Yes, which calls EraseData.
        Button no = Kit.Button("NoButton", areYouSure.transform, title.OpenFileSelect);
        Kit.Button("YesButton", areYouSure.transform, title.EraseData);
        areYouSure.firstSelected = no.gameObject;
        Kit.Set(title, "areYouSure", areYouSure);
    }

    /// <summary>
    /// Gives a card two children, UsedFile and EmptyFile, and puts every save detail under
    /// UsedFile, so deactivating UsedFile hides them all; MonstermonShine and Linda start inactive.
    /// </summary>
    static void BuildFileCard(UIFile file, TextTable uiTable)
    {
        Transform t = file.transform;
        Kit.Set(file, "uiTable", uiTable);
        GameObject used = Kit.Obj("UsedFile", t);
        Kit.Set(file, "usedFile", used);
        Kit.Set(file, "emptyFile", Kit.Obj("EmptyFile", t));
        Kit.Set(file, "wednesdayText", Kit.Text("WednesdayText", used.transform));
        Kit.Set(file, "monstermonText", Kit.Text("MonstermonText", used.transform));
        Kit.Set(file, "mmShine", Kit.Obj("MonstermonShine", used.transform, false));
        Kit.Set(file, "linda", Kit.Obj("Linda", used.transform, false));
        // The eight icon names follow the first eight entries of UnlockablesManager.UNLOCKS in
        // order and are also the card's field names; LINDA has the Linda object instead. Each icon
        // starts black.
        foreach (string item in new[] { "playbook", "ventMap", "mop", "gatorNugget", "whiteFlower", "superCure", "decoder", "carRemote" })
        {
            Image icon = Kit.Add<Image>(item, used.transform);
            icon.color = Color.black;
            Kit.Set(file, item, icon);
        }
    }
}
