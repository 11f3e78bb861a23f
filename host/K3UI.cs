// Part of the "Kindergarten3" scene (see Kindergarten3Scene.cs): the UI canvas (HUD, pause menu and its panels, day cards,
// death panel, Alice's code sheets), the bedroom's item and Monstermon shelves, and the tutorial triggers.
using System;
using System.Collections.Generic;
using System.Reflection;
using PixelCrushers;
using PixelCrushers.DialogueSystem;
using TextFx;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;
using UIPanel = PixelCrushers.Wrappers.UIPanel;

public static class K3UI
{
    // The unlockable items in SaveData.unlocks order; their names are the Dialogue-database item names.
    static readonly string[] Items = { "Playbook", "VentMap", "Mop", "GatorNugget", "WhiteFlower", "SuperCure", "Decoder", "CarRemote" };
    // Mission map entries in CharacterKey order.
    static readonly string[] Missions = { "Teacher", "Carla", "Janitor", "Davey", "Emmy", "Felix", "Alice", "Nugget", "Lily" };

    /// <summary>
    /// Build creates every UI object under one root canvas and wires each serialized field with
    /// Kit.Set. It creates components before the buttons that call them, because each button's
    /// listener is bound to an instance that must already exist: UIController and all the panels
    /// come before any pause-menu button. The bedroom and the tutorial triggers come last and do
    /// not depend on the canvas.
    /// </summary>
    public static void Build()
    {
        // The canvas has no parent, so it sits at the scene root. It is also stored in K3.Canvas,
        // and the return value is used as the parent of every HUD element and panel below.
        Transform canvas = K3.Canvas = Kit.Add<Canvas>("Canvas").transform;
        // One UITable instance is shared by the time panel, the Wednesday panel, the accessibility
        // panel and both code panels.
        TextTable uiTable = TextTable.Load("UITable.json");

        ApplePanel apples = K3.Add<ApplePanel>("ApplePanel", canvas);
        // The five images Apple1 to Apple5 feed two fields: the images themselves, and their
        // transforms in the same order.
        Image[] appleIcons = Images("Apple", 5, apples.transform);
        Kit.Set(apples, "appleSprites", appleIcons);
        Kit.Set(apples, "apples", Array.ConvertAll(appleIcons, i => i.transform));
        TimePanel time = K3.Add<TimePanel>("TimePanel", canvas);
        Kit.Set(time, "text", Kit.Text("TimeText", time.transform));
        Kit.Set(time, "textTable", uiTable);
        WaitingLogoBehavior waiting = K3.Add<WaitingLogoBehavior>("WaitingLogo", canvas);
        Image dots = Kit.Add<Image>("Dots", waiting.transform);
        dots.enabled = false;
        Kit.Set(waiting, "dots", dots);

        InventoryBehavior inventory = K3.Add<InventoryBehavior>("Inventory", canvas);
        ItemSpriteArray itemSprites = ScriptableObject.CreateInstance<ItemSpriteArray>();
        // This reads initialDatabase from a DialogueSystemController, so one must already be in
        // the scene when Build runs. The result holds one sprite per database item, in database
        // order, each named after its item's Name.
        Kit.Set(itemSprites, "sprites", Object.FindAnyObjectByType<DialogueSystemController>().initialDatabase.items.ConvertAll(i => new Sprite(i.Name)).ToArray());
        Kit.Set(inventory, "itemSprites", itemSprites);
        // This creates ten inventory slots, Item1 to Item10. Each starts inactive and has its own
        // ItemImage child and Animator.
        for (int i = 1; i <= 10; i++)
        {
            ItemBehavior item = Kit.Obj("Item" + i, inventory.transform, false).AddComponent<ItemBehavior>();
            Kit.Set(item, "itemImage", Kit.Add<Image>("ItemImage", item.transform));
            Kit.Set(item, "animator", item.gameObject.AddComponent<Animator>());
        }

        WednesdayPanel wednesday = K3.Add<WednesdayPanel>("WednesdayPanel", canvas);
        Kit.Set(wednesday, "canvasGroup", wednesday.gameObject.AddComponent<CanvasGroup>());
        Kit.Set(wednesday, "wednesdayText", Kit.Text("WednesdayText", wednesday.transform, "Wednesday"));
        Kit.Set(wednesday, "againText", Kit.Text("AgainText", wednesday.transform));
        Kit.Set(wednesday, "uiTable", uiTable);

        EndDayPanel endDay = K3.Add<EndDayPanel>("EndDayPanel", canvas);
        CanvasGroup endDayGroup = endDay.gameObject.AddComponent<CanvasGroup>();
        // The end-of-day card starts fully transparent.
        endDayGroup.alpha = 0f;
        Kit.Set(endDay, "canvasGroup", endDayGroup);
        Kit.Set(endDay, "dayCompleteText", Kit.Add<TextFxUGUI>("DayCompleteText", endDay.transform));

        MonstermonUnlockedPanel unlocked = K3.Add<MonstermonUnlockedPanel>("MonstermonUnlockedPanel", canvas);
        Image toast = Kit.Add<Image>("UnlockPanel", unlocked.transform);
        toast.rectTransform.anchoredPosition = new Vector2(144f, -50f);
        Kit.Text("UnlockText", toast.transform, "Monstermon unlocked!");
        Kit.Set(unlocked, "unlockPanel", toast.rectTransform);

        ScreenFlare flare = K3.Add<ScreenFlare>("ScreenFlare", canvas);
        // Fader keeps only the colour's RGB with alpha 0, so the flare starts invisible.
        // Color.clear gives (0, 0, 0, 0).
        Kit.Set(flare, "flare", Fader("Flare", flare.transform, Color.clear));

        UIController ui = K3.Add<UIController>("UIController", canvas);
        // The black and red panels start as transparent black (0, 0, 0, 0) and transparent red (1,
        // 0, 0, 0).
        Kit.Set(ui, "blackPanel", Fader("BlackPanel", canvas, Color.black));
        Kit.Set(ui, "redPanel", Fader("RedPanel", canvas, Color.red));
        CanvasGroup thanks = Kit.Add<CanvasGroup>("ThanksForPlaying", canvas);
        thanks.alpha = 0f;
        Kit.Text("ThanksText", thanks.transform, "Thanks for playing!");
        Kit.Set(ui, "thanksForPlaying", thanks);

        // Panel creates each panel's GameObject inactive, so none of these panels shows when the
        // scene starts.
        PauseUIPanel pause = Panel<PauseUIPanel>("PausePanel", canvas);
        RestartUIPanel restart = Panel<RestartUIPanel>("RestartPanel", canvas);
        MissionMapUIPanel missionMap = Panel<MissionMapUIPanel>("MissionMapPanel", canvas);
        MonstermonCollectionPanel monstermon = Panel<MonstermonCollectionPanel>("MonstermonPanel", canvas);
        UIPanel controls = Panel<UIPanel>("ControlsPanel", canvas);
        UIPanel options = Panel<UIPanel>("OptionsPanel", canvas);
        VideoOptionsUIPanel video = Panel<VideoOptionsUIPanel>("VideoOptionsPanel", canvas);
        AudioOptionsUIPanel audio = Panel<AudioOptionsUIPanel>("AudioOptionsPanel", canvas);
        AccessibilityOptionsUIPanel accessibility = Panel<AccessibilityOptionsUIPanel>("AccessibilityPanel", canvas);
        ItemSelectPanel itemSelect = Panel<ItemSelectPanel>("ItemSelectPanel", canvas);
        DeathPanel death = Panel<DeathPanel>("DeathPanel", canvas);
        Kit.Set(ui, "pausePanel", pause);
        Kit.Set(ui, "restartPanel", restart);
        Kit.Set(ui, "missionMapPanel", missionMap);
        Kit.Set(ui, "monstermonPanel", monstermon);
        Kit.Set(ui, "controlsPanel", controls);
        Kit.Set(ui, "optionsPanel", options);
        Kit.Set(ui, "videoOptionsPanel", video);
        Kit.Set(ui, "audioOptionsPanel", audio);
        Kit.Set(ui, "accessibilityPanel", accessibility);
        Kit.Set(ui, "itemSelectPanel", itemSelect);
        Kit.Set(ui, "deathPanel", death);

        // The Resume button becomes the pause panel's firstSelected object.
        pause.firstSelected = Kit.Button("ResumeButton", pause.transform, pause.CallResume).gameObject;
        Kit.Set(pause, "restartButton", Kit.Button("RestartButton", pause.transform, ui.CallRestartButton));
        Kit.Button("MissionMapButton", pause.transform, ui.CallMissionMap);
        // UnityEvent listeners run in the order they were added. A click therefore calls
        // ui.CallMonstermon first, then monstermon.CheckInitializePanel.
        Kit.Button("MonstermonButton", pause.transform, ui.CallMonstermon).onClick.AddListener(monstermon.CheckInitializePanel);
        Kit.Button("ControlsButton", pause.transform, ui.CallControls);
        Kit.Button("OptionsButton", pause.transform, ui.CallOptions);
        Kit.Button("QuitButton", pause.transform, pause.CallQuit);

        // restartButtons[i] restarts TimePeriod i + 2 (SchoolyardTime first).
        List<GameObject> restartButtons = new List<GameObject>();
        // The loop walks the TimePeriod values from SchoolyardTime through NuggetTime inclusive by
        // incrementing the enum. It relies on those values being consecutive integers.
        for (TimePeriod t = TimePeriod.SchoolyardTime; t <= TimePeriod.NuggetTime; t++)
        {
            // The period is copied into a fresh local on each pass. If the lambdas captured t, the
            // for-loop variable, they would all share it and see its value after the loop ends:
            // one past NuggetTime.
            int period = (int)t;
            restartButtons.Add(Kit.Button("Restart" + t, restart.transform, () => restart.CallRestart(period)).gameObject);
        }
        Kit.Set(restart, "restartButtons", restartButtons.ToArray());
        Kit.Button("RestartBackButton", restart.transform, restart.CallBack);

        BuildMissionMap(missionMap);
        // Missions[0] is "Teacher", and BuildMissionMap names each entry npc + "Entry", so this
        // finds the first entry. If that entry were renamed, Find would return null and this line
        // would throw.
        missionMap.firstSelected = missionMap.transform.Find("TeacherEntry").gameObject;
        Kit.Button("MissionMapBackButton", missionMap.transform, ui.CallPause);

        Kit.Set(monstermon, "monstermonDescriptions", TextTable.Load("MonstermonDescriptions.json"));
        Kit.Set(monstermon, "monstermonLocations", TextTable.Load("MonstermonLocations.json"));
        Transform mmButtons = Kit.Obj("Buttons", monstermon.transform).transform;
        Transform mmExclamations = Kit.Obj("Exclamations", monstermon.transform).transform;
        // This creates fifty collection buttons, Monstermon0 to Monstermon49, and fifty "!" texts,
        // Exclamation0 to Exclamation49. Unlike Images, these names count from 0. The copy x gives
        // each click its own index: button 7 calls SelectMonstermon(7).
        for (int i = 0; i < 50; i++)
        {
            int x = i;
            Button b = Kit.Button("Monstermon" + i, mmButtons, () => monstermon.SelectMonstermon(x));
            // The hierarchy is Button > ButtonColor > ButtonBorder > Image.
            Kit.Add<Image>("Image", Kit.Obj("ButtonBorder", Kit.Obj("ButtonColor", b.transform).transform).transform);
            Kit.Text("Exclamation" + i, mmExclamations, "!");
        }
        Kit.Set(monstermon, "buttonsPanel", mmButtons);
        Kit.Set(monstermon, "exclamationsPanel", mmExclamations);
        Kit.Set(monstermon, "infoText", Kit.Text("InfoText", monstermon.transform));
        // GetChild(0) is Monstermon0, the first button created under the Buttons object.
        monstermon.firstSelected = mmButtons.GetChild(0).gameObject;
        Kit.Button("MonstermonBackButton", monstermon.transform, ui.CallPause);

        controls.firstSelected = Kit.Button("ControlsBackButton", controls.transform, ui.CallPause).gameObject;

        options.firstSelected = Kit.Button("VideoButton", options.transform, ui.CallVideo).gameObject;
        // After ui.CallAudio, the Audio button also calls audio.InitValues.
        Kit.Button("AudioButton", options.transform, ui.CallAudio).onClick.AddListener(audio.InitValues);
        Kit.Button("AccessibilityButton", options.transform, ui.CallAccessibility);
        Kit.Button("OptionsBackButton", options.transform, ui.CallPause);

        Kit.Set(video, "resolutionSettingText", Kit.Text("ResolutionText", video.transform));
        video.firstSelected = Kit.Button("PrevResolutionButton", video.transform, video.PrevResolution).gameObject;
        Kit.Button("NextResolutionButton", video.transform, video.NextResolution);
        // The full-screen check mark is an Image placed as a child of the FullScreenButton itself.
        Kit.Set(video, "fullScreenCheckMark", Kit.Add<Image>("Check", Kit.Button("FullScreenButton", video.transform, video.ToggleFullScreen).transform));
        Kit.Button("ApplyButton", video.transform, video.ApplyChanges);
        Kit.Button("VideoBackButton", video.transform, ui.CallOptions);

        // KGSlider is private to the panel: its entries are created as Unity's loader creates them, in SFXTypes order.
        Type kgSlider = typeof(AudioOptionsUIPanel).GetNestedType("KGSlider", BindingFlags.NonPublic);
        // The array is built with the private KGSlider element type, so Kit.Set can assign it to
        // the panel's field. It has exactly three slots. Each entry is stored at (int)type, so
        // SFXTypes values must run from 0 to 2, or SetValue throws IndexOutOfRangeException.
        Array sliders = Array.CreateInstance(kgSlider, 3);
        foreach (SFXTypes type in Enum.GetValues(typeof(SFXTypes)))
        {
            int x = (int)type;
            Image border = Kit.Add<Image>(type + "Volume", audio.transform);
            Slider slider = Kit.Add<Slider>(type + "Slider", border.transform);
            // The listener ignores the new slider value v and passes only the slider's index to
            // UpdateSliderValue.
            slider.onValueChanged.AddListener(v => audio.UpdateSliderValue(x));
            // Passing true lets Activator use KGSlider's non-public parameterless constructor.
            object entry = Activator.CreateInstance(kgSlider, true);
            Kit.Set(entry, "slider", slider);
            Kit.Set(entry, "valueText", Kit.Text("Value", border.transform));
            Kit.Set(entry, "border", border);
            Kit.Set(entry, "rect", border.rectTransform);
            // For example, the SFXTypes value 1 lands in sliders[1], alongside its own slider,
            // value text, border and rect.
            sliders.SetValue(entry, x);
        }
        Kit.Set(audio, "sliders", sliders);
        // Leaving the audio panel first calls audio.SetValues and then returns to the options menu
        // through ui.CallOptions.
        Kit.Button("AudioBackButton", audio.transform, audio.SetValues).onClick.AddListener(ui.CallOptions);

        Kit.Set(accessibility, "wiggle", K3.wiggle);
        Kit.Set(accessibility, "wave", K3.wave);
        Button colorBlind = Kit.Button("ColorBlindButton", accessibility.transform, accessibility.ToggleColorBlind);
        Kit.Set(accessibility, "colorblindCheck", Kit.Add<Image>("Check", colorBlind.transform));
        Kit.Set(accessibility, "textFXCheck", Kit.Add<Image>("Check", Kit.Button("TextFXButton", accessibility.transform, accessibility.ToggleTextFX).transform));
        Kit.Set(accessibility, "toolTipText", Kit.Text("ToolTip", accessibility.transform));
        Kit.Set(accessibility, "textTable", uiTable);
        accessibility.firstSelected = colorBlind.gameObject;
        Kit.Button("AccessibilityBackButton", accessibility.transform, ui.CallOptions);

        Kit.Set(itemSelect, "remainingText", Kit.Text("RemainingText", itemSelect.transform, "4"));
        Kit.Set(itemSelect, "toolTip", Kit.Text("ToolTip", itemSelect.transform));
        Kit.Set(itemSelect, "questionText", Kit.Text("QuestionText", itemSelect.transform, "?"));
        Kit.Set(itemSelect, "unlockedItemsTable", TextTable.Load("UnlockedItemsTable.json"));
        // This creates one select button per Items entry, such as SelectPlaybook and
        // SelectVentMap, each with an Image child named after its item. Button i calls
        // SubmitItem(i), so indexes follow the Items order.
        Image[] itemImages = new Image[Items.Length];
        for (int i = 0; i < Items.Length; i++)
        {
            int x = i;
            itemImages[i] = Kit.Add<Image>(Items[i], Kit.Button("Select" + Items[i], itemSelect.transform, () => itemSelect.SubmitItem(x)).transform);
        }
        Kit.Set(itemSelect, "itemSprites", itemImages);
        // The parent of the first item image is the SelectPlaybook button.
        itemSelect.firstSelected = itemImages[0].transform.parent.gameObject;
        Kit.Button("ItemSelectDoneButton", itemSelect.transform, ui.CloseItemSelect);

        Kit.Set(death, "youDiedText", Kit.Text("YouDiedText", death.transform));
        Kit.Set(death, "deathMessage", Kit.Text("DeathMessage", death.transform));
        Kit.Set(death, "deathTable", TextTable.Load("DeathTable.json"));
        // This creates one sprite per MonstermonList value, in the order Enum.GetValues returns
        // them, each named after its enum member.
        Kit.Set(death, "monstermonSprites", Array.ConvertAll((MonstermonList[])Enum.GetValues(typeof(MonstermonList)), m => new Sprite(m.ToString())));
        // The Monstermon death panel starts inactive inside the death panel.
        GameObject mmDeath = Kit.Obj("MonstermonDeathPanel", death.transform, false);
        Kit.Set(death, "mmDeathPanel", mmDeath);
        Kit.Set(death, "mmDeathSprite", Kit.Add<Image>("MonstermonSprite", mmDeath.transform));
        death.firstSelected = Kit.Button("TryAgainButton", death.transform, death.TryAgain).gameObject;

        BuildCodePanels(canvas, uiTable);
        BuildBedroom(K3.Room(Room.Bedroom));
        // Both tutorial triggers sit at the scene root. Each trigger's conversation name equals
        // its object name.
        foreach (string tutorial in new[] { "Tutorial", "MonstermonTutorial" })
            Kit.Add<DialogueSystemTrigger>(tutorial).conversation = tutorial;
    }

    /// <summary>
    /// BuildMissionMap fills the map panel's shared fields, then builds one entry button per
    /// Missions name. Each entry carries its own MissionMapData asset.
    /// </summary>
    static void BuildMissionMap(MissionMapUIPanel map)
    {
        Kit.Set(map, "entryData", TextTable.Load("MissionMapTable.json"));
        Kit.Set(map, "victoryScreen", Kit.Add<Image>("VictoryScreen", map.transform));
        Kit.Set(map, "victoryQuestionMark", Kit.Text("VictoryQuestionMark", map.transform, "?"));
        Kit.Set(map, "faceIcons", Images("Face", 3, map.transform));
        Kit.Set(map, "missionDescription", Kit.Text("MissionDescription", map.transform));
        Kit.Set(map, "noneText", Kit.Text("NoneText", map.transform, "None"));
        // The map gets eight requirement slots, Requirement1 to Requirement8, one per item. The
        // same images are also passed as their GameObjects.
        Image[] requirements = Images("Requirement", Items.Length, map.transform);
        Kit.Set(map, "requirementImages", requirements);
        Kit.Set(map, "requirementObjects", Array.ConvertAll(requirements, r => r.gameObject));

        MissionMapEntryBehavior[] entries = new MissionMapEntryBehavior[Missions.Length];
        for (int i = 0; i < Missions.Length; i++)
        {
            string npc = Missions[i];
            MissionMapData data = ScriptableObject.CreateInstance<MissionMapData>();
            data.name = npc;
            // CharacterKey is the index into Missions: 0 for Teacher through 8 for Lily.
            data.CharacterKey = i;
            data.NPCName = npc;
            // The final mission (Lily's) asks for every other mission; the others ask for none.
            int[] required = npc == "Lily" ? new[] { 0, 1, 2, 3, 4, 5, 6, 7 } : new int[0];
            Kit.Set(data, "requirements", required);
            // Requirement sprites are named after items. Lily's requirements 0 to 7 give sprites
            // Playbook through CarRemote, while every other entry gets an empty array.
            Kit.Set(data, "requirementSprites", Array.ConvertAll(required, r => new Sprite(Items[r])));
            Kit.Set(data, "faces", new[] { new Sprite(npc + "Face") });
            Kit.Set(data, "victoryScreen", new Sprite(npc + "Victory"));

            // No listener is passed here. SendData can only be bound after the
            // MissionMapEntryBehavior component exists on the button, two lines later.
            Button b = Kit.Button(npc + "Entry", map.transform, null);
            Kit.Add<Image>("Background", b.transform);
            MissionMapEntryBehavior entry = entries[i] = b.gameObject.AddComponent<MissionMapEntryBehavior>();
            b.onClick.AddListener(entry.SendData);
            Kit.Set(entry, "titleText", Kit.Text("Title", b.transform));
            Kit.Set(entry, "itemIcon", Kit.Add<Image>("ItemIcon", b.transform));
            Kit.Set(entry, "missionMapData", data);
        }
        Kit.Set(map, "entries", entries);
    }

    // Alice's decoded code sheets (the lab's and the roof's), and the colour-blind letters that ColorBlindEnabler shows.
    static void BuildCodePanels(Transform canvas, TextTable uiTable)
    {
        // This collects each code panel's ColorBlindCanvas and hands both to the
        // ColorBlindEnabler, which is created after the loop.
        List<Canvas> colorBlind = new List<Canvas>();
        foreach (string name in new[] { "LabCodePanel", "RoofCodePanel" })
        {
            AliceCodePanel panel = Panel<AliceCodePanel>(name, canvas);
            Kit.Set(panel, "faderPanel", Fader("Fader", panel.transform, Color.black));
            Kit.Set(panel, "slideCodeSprites", Images("SlideCode", 3, panel.transform));
            Kit.Set(panel, "gunCodeSprites", Images("GunCode", 3, panel.transform));
            foreach (string shape in new[] { "squares", "circles", "triangles" })
                Kit.Set(panel, shape, new[] { new Sprite(shape + "1"), new Sprite(shape + "2") });
            // The colour-blind canvas starts disabled.
            Canvas cb = Kit.Add<Canvas>("ColorBlindCanvas", panel.transform);
            cb.enabled = false;
            colorBlind.Add(cb);
            // Each panel gets three slide-code letters (code1CB) and three gun-code letters
            // (code2CB), named SlideCodeLetter1 to 3 and GunCodeLetter1 to 3.
            TMP_Text[] code1 = new TMP_Text[3], code2 = new TMP_Text[3];
            for (int i = 0; i < 3; i++)
            {
                code1[i] = Kit.Text("SlideCodeLetter" + (i + 1), cb.transform);
                code2[i] = Kit.Text("GunCodeLetter" + (i + 1), cb.transform);
            }
            Kit.Set(panel, "code1CB", code1);
            Kit.Set(panel, "code2CB", code2);
            Kit.Set(panel, "uiTable", uiTable);
            // The close button calls panel.ClosePage, then panel.Close. The same button is the
            // panel's firstSelected object.
            Button close = Kit.Button(name + "CloseButton", panel.transform, panel.ClosePage);
            close.onClick.AddListener(panel.Close);
            panel.firstSelected = close.gameObject;
        }
        Kit.Set(K3.Add<ColorBlindEnabler>("ColorBlindEnabler", canvas), "colorBlindCanvases", colorBlind.ToArray());
    }

    static void BuildBedroom(Transform bedroom)
    {
        // The shelf's conversation opens the item select.
        InteractableObjectBehavior shelfProp = K3.Interactable("ItemShelf", bedroom);
        // The shelf sits at (0.5, -0.6) within the bedroom, with a 0.3 by 0.3 box collider.
        shelfProp.transform.localPosition = new Vector3(0.5f, -0.6f, 0f);
        shelfProp.GetComponent<BoxCollider2D>().size = new Vector2(0.3f, 0.3f);
        ItemShelfBehavior shelf = shelfProp.gameObject.AddComponent<ItemShelfBehavior>();
        // This creates one SpriteRenderer per Items entry, ShelfPlaybook through ShelfCarRemote,
        // in the same order as the unlockable items.
        Kit.Set(shelf, "itemSprites", Array.ConvertAll(Items, i => Kit.Add<SpriteRenderer>("Shelf" + i, shelf.transform)));

        MonstermonShelvesController shelves = K3.Add<MonstermonShelvesController>("MonstermonShelves", bedroom);
        // There are fifty shelf sprites, ShelfMonstermon0 to ShelfMonstermon49, the same count as
        // the collection buttons. Each has its own Animator.
        SpriteRenderer[] mons = new SpriteRenderer[50];
        for (int i = 0; i < mons.Length; i++)
        {
            mons[i] = Kit.Add<SpriteRenderer>("ShelfMonstermon" + i, shelves.transform);
            mons[i].gameObject.AddComponent<Animator>();
        }
        Kit.Set(shelves, "mmSprites", mons);
        // Each glow object has the same name as the field it fills, and starts as Color.clear,
        // which is invisible.
        foreach (string glow in new[] { "rugGlow", "glowGradient" })
        {
            SpriteRenderer s = Kit.Add<SpriteRenderer>(glow, shelves.transform);
            s.color = Color.clear;
            Kit.Set(shelves, glow, s);
        }
        foreach (string particles in new[] { "jumpParticles", "portalParticles", "lightParticles" })
            Kit.Set(shelves, particles, Kit.Add<ParticleSystem>(particles, shelves.transform));
    }

    /// <summary>
    /// Panel creates the GameObject inactive, then hands it to K3.Add to add the panel component.
    /// </summary>
    static T Panel<T>(string name, Transform parent) where T : PixelCrushers.UIPanel
    {
        return K3.Add<T>(Kit.Obj(name, parent, false));
    }

    /// <summary>
    /// Fader returns an Image with c's RGB and alpha 0. For example, Color.red becomes (1, 0, 0,
    /// 0).
    /// </summary>
    static Image Fader(string name, Transform parent, Color c)
    {
        Image image = Kit.Add<Image>(name, parent);
        image.color = new Color(c.r, c.g, c.b, 0f);
        return image;
    }

    /// <summary>
    /// Names count from 1: Images("Face", 3, parent) creates Face1, Face2 and Face3 under parent,
    /// in that order.
    /// </summary>
    static Image[] Images(string name, int n, Transform parent)
    {
        Image[] images = new Image[n];
        for (int i = 0; i < n; i++) images[i] = Kit.Add<Image>(name + (i + 1), parent);
        return images;
    }
}
