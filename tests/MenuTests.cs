/*
 * Works through the pause menu and its sub-panels, video, audio and accessibility options,
 * restart, quit, the inventory, the item shelf, the mission map, the monstermon collection and the
 * death panel. Each test drives them with input and click commands. It then checks panel state,
 * player state, time scale, PlayerPrefs, the Lua database and the slot 0 save. The private helpers
 * find panels even while they are inactive, read UI text and colors by object path, and read mixer
 * volumes by reflection. They can also write a non-new save with chosen unlocks before the day
 * starts, and WalkTo steers the player to an object frame by frame.
 */
using System;
using System.Globalization;
using System.Reflection;
using PixelCrushers;
using PixelCrushers.DialogueSystem;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class MenuTests : GameTest
{
    /// <summary>
    /// Including inactive objects lets a closed panel still be found, so tests can assert that it
    /// is inactive instead of getting null.
    /// </summary>
    static T Panel<T>() where T : UIPanel => UnityEngine.Object.FindAnyObjectByType<T>(FindObjectsInactive.Include);
    /// <summary>
    /// A panel counts as open only when its own state says Open and its object is also active.
    /// </summary>
    static bool IsOpen(UIPanel p) => p.panelState == PanelState.Open && p.gameObject.activeSelf;
    /// <summary>
    /// The alpha of the black overlay is expected at 0.8 while paused and at 0 after resuming.
    /// </summary>
    static float Darken => GameObject.Find("BlackPanel").GetComponent<Image>().color.a;
    static string Text(string path) => GameObject.Find(path).GetComponent<TMP_Text>().text;
    static Canvas CodeSheetColorBlind => UnityEngine.Object.FindAnyObjectByType<AliceCodePanel>(FindObjectsInactive.Include).transform.Find("ColorBlindCanvas").GetComponent<Canvas>();
    static Color ImageColor(string path) => GameObject.Find(path).GetComponent<Image>().color;

    // The exposed volume parameter of one of SFXManager's mixer groups.
    static float MixerDb(string group, string parameter)
    {
        // The mixer group is read from the private SFXManager field whose name is given, on its
        // singleton instance. GetFloat returns false for a parameter that is not exposed, which
        // fails the assert.
        AudioMixerGroup g = (AudioMixerGroup)typeof(SFXManager).GetField(group, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(SFXManager.instance);
        Assert.True(g.audioMixer.GetFloat(parameter, out float db));
        return db;
    }

    // A file played before: no tutorial, with these unlocks.
    static void StartDayWithUnlocks(params int[] unlocks)
    {
        // The save must be written before StartDay so that opening File1 loads it. With newFile
        // false, the tutorial is skipped.
        SaveData save = new SaveData(0) { newFile = false };
        foreach (int u in unlocks) save.unlocks[u] = true;
        save.SaveGame();
        StartDay();
    }

    static void WalkTo(string name)
    {
        Transform target = GameObject.Find(name).transform;
        // The loop stops within 0.1 units or after 300 frames. Releasing the move afterward keeps
        // the player from walking on past the target.
        for (int i = 0; i < 300 && Vector2.Distance(Player.position, target.position) > 0.1f; i++)
        {
            Vector2 d = (target.position - Player.position).normalized;
            Commands.Run("input Move " + d.x.ToString(CultureInfo.InvariantCulture) + " " + d.y.ToString(CultureInfo.InvariantCulture));
            Engine.Frame();
        }
        Run("input Move 0 0");
    }

    [Fact]
    public void PauseFreezesTheGameAndPausingAgainResumes()
    {
        StartDay();
        ChangePeriod("SchoolyardTime", "Schoolyard");
        Run("input Pause", "wait 1");
        Assert.Equal(PlayerState.Paused, K3.Edc.GetPlayerState());
        Assert.Equal(0f, Time.timeScale);
        Assert.True(IsOpen(Panel<PauseUIPanel>()));
        // The alpha is compared to two decimals.
        Assert.Equal(0.8f, Darken, 2);
        Run("input Pause", "wait 1");
        Assert.Equal(PlayerState.Actionable, K3.Edc.GetPlayerState());
        Assert.Equal(1f, Time.timeScale);
        Assert.False(Panel<PauseUIPanel>().gameObject.activeSelf);
        Assert.Equal(0f, Darken, 2);
    }

    [Fact]
    public void VideoOptionsApplyTheChosenResolution()
    {
        StartDay();
        Run("input Pause", "wait 0.5", "click OptionsButton", "wait 0.5", "click VideoButton", "wait 0.5");
        // The expected mode is the one just before the current width in the resolution list,
        // clamped at 0. For example, if the current width is at index 3, index 2 is expected,
        // while at index 0 it stays at 0. If FindIndex finds no match it returns -1, and Math.Max
        // also turns that into 0.
        Resolution[] modes = Screen.resolutions;
        int current = Array.FindIndex(modes, r => r.width == Screen.currentResolution.width);
        Resolution chosen = modes[Math.Max(current - 1, 0)];
        Run("click PrevResolutionButton", "click FullScreenButton", "click ApplyButton");
        Assert.Equal(chosen.width + "x" + chosen.height, Text("ResolutionText"));
        Assert.Equal(chosen.width, PlayerPrefs.GetInt("ScreenWidth"));
        Assert.Equal(chosen.height, PlayerPrefs.GetInt("ScreenHeight"));
        // Because the default is 1, a missing key would fail. The full-screen toggle must have
        // been saved as 0.
        Assert.Equal(0, PlayerPrefs.GetInt("FullScreen", 1));
        Assert.Equal(chosen.width, Screen.currentResolution.width);
        Assert.False(Screen.fullScreen);
    }

    [Fact]
    public void AudioSlidersSetTheMixerAndSaveTheVolumes()
    {
        StartDay();
        Run("input Pause", "wait 0.5", "click OptionsButton", "wait 0.5", "click AudioButton", "wait 0.5");
        Assert.Equal(0.5f, GameObject.Find("musicSlider").GetComponent<Slider>().value);
        GameObject.Find("musicSlider").GetComponent<Slider>().value = 0.25f;
        GameObject.Find("environmentSlider").GetComponent<Slider>().value = 0f;
        GameObject.Find("uiSlider").GetComponent<Slider>().value = 1f;
        // The mixer works in decibels: a slider value v becomes 20·log10(v), so 0.25 gives about
        // -12.04 dB and 1 gives 0 dB. Zero has no logarithm, and it is expected to set -80 dB
        // instead.
        Assert.Equal(20f * (float)Math.Log10(0.25), MixerDb("musicMixer", "MusicVolume"), 2);
        Assert.Equal(-80f, MixerDb("environmentMixer", "SFXVolume"));
        Assert.Equal(0f, MixerDb("uiMixer", "UIVolume"), 2);
        Run("click AudioBackButton", "wait 0.5");
        // The defaults of -1 make an unsaved key fail. The values are checked after the back
        // button has closed the audio panel.
        Assert.Equal(0.25f, PlayerPrefs.GetFloat("MusicVolume", -1f));
        Assert.Equal(0f, PlayerPrefs.GetFloat("SFXVolume", -1f));
        Assert.Equal(1f, PlayerPrefs.GetFloat("UIVolume", -1f));
        Assert.True(IsOpen(GameObject.Find("OptionsPanel").GetComponent<UIPanel>()));
    }

    [Fact]
    public void AccessibilityOptionsApplyNowAndAtTheNextStart()
    {
        StartDay();
        Run("input Pause", "wait 0.5", "click OptionsButton", "wait 0.5", "click AccessibilityButton", "wait 0.5");
        Run("click ColorBlindButton", "click TextFXButton");
        Assert.True(CodeSheetColorBlind.enabled);
        // Turning text effects off must zero the wave and wiggle amplitudes at once, not only
        // after a restart.
        Assert.Equal(0f, K3.wave.baseAmplitude);
        Assert.Equal(0f, K3.wiggle.baseAmplitude);
        Run("click AccessibilityBackButton", "wait 0.5");
        Assert.Equal(1, PlayerPrefs.GetInt("ColorBlind"));
        Assert.Equal(0, PlayerPrefs.GetInt("TextFX", 1));
        // Quitting and opening File1 again shows that both settings come back from PlayerPrefs on
        // the next start.
        Run("input Pause", "wait 0.5", "click QuitButton", "wait 6", "click PlayButton", "click File1", "wait 10");
        Assert.Equal("Kindergarten3", SceneManager.GetActiveScene().name);
        Assert.Equal(0f, K3.wave.baseAmplitude);
        Assert.Equal(0f, K3.wiggle.baseAmplitude);
        Assert.True(CodeSheetColorBlind.enabled);
    }

    [Fact]
    public void RestartLoadsThePeriodsCheckpoint()
    {
        StartDay();
        ChangePeriod("SchoolyardTime", "Schoolyard");
        DialogueLua.SetVariable("StudyHall", true);
        Run("input Eat", "wait 1");
        Assert.Equal("1", Lua("Apples"));
        Run("input Pause", "wait 0.5", "click RestartButton", "wait 0.5");
        bool arrived = false;
        NPCBehavior nugget = NPCManager.Instance.GetNPC("Nugget");
        // A walk started before the restart must be cancelled by it. Its callback would set
        // arrived, and after the restart it must still be false.
        nugget.WalkStraightLine(nugget.transform.position + new Vector3(0.3f, 0f), 0.3f, () => arrived = true);
        Run("click RestartSchoolyardTime", "wait 3");
        Assert.False(arrived);
        // The fifth apple slot shows the default icon again, along with the other reset values
        // below.
        Assert.Equal("DefaultEndIcon", GameObject.Find("ApplePanel/Apple5").GetComponent<Image>().sprite.name);
        Assert.Equal("0", Lua("Apples"));
        Assert.False(DialogueLua.GetVariable("StudyHall").asBool);
        Assert.Equal(PlayerState.Actionable, K3.Edc.GetPlayerState());
        Assert.Equal(1f, Time.timeScale);
        Run("input Pause", "wait 1");
        Assert.True(IsOpen(Panel<PauseUIPanel>()));
        Assert.Equal(0.8f, Darken, 2);
    }

    [Fact]
    public void QuitGoesBackToTheTitleWithTheDatabaseReset()
    {
        StartDay();
        ChangePeriod("SchoolyardTime", "Schoolyard");
        DialogueLua.SetVariable("StudyHall", true);
        Run("input Pause", "wait 0.5", "click QuitButton", "wait 2");
        Assert.Equal("TitleScreen", SceneManager.GetActiveScene().name);
        Assert.False(DialogueLua.GetVariable("StudyHall").asBool);
        // Quitting must clear the Lua database, set the current period back to None and leave the
        // time scale at 1.
        Assert.Equal(TimePeriod.None, K3.Edc.GetCurrentTime());
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void TheInventoryShowsTheItemsLuaHoldsEachPeriod()
    {
        StartDay();
        // Inventory is a comma-separated Lua string set before the period change, and the change
        // builds one item object per entry. With two entries there is no Item3.
        DialogueLua.SetVariable("Inventory", "Rock,Phone");
        ChangePeriod("SchoolyardTime", "Schoolyard");
        Assert.Equal("Rock", GameObject.Find("Inventory/Item1").GetComponent<ItemBehavior>().GetItem());
        Assert.Equal("Phone", GameObject.Find("Inventory/Item2").GetComponent<ItemBehavior>().GetItem());
        Assert.Null(GameObject.Find("Inventory/Item3"));
    }

    [Fact]
    public void LearsPropsAreTakenFromTheInventoryWithoutAnyGoo()
    {
        StartDay();
        DialogueLua.SetVariable("Inventory", "BouquetBlue,Crown");
        ChangePeriod("SchoolyardTime", "Schoolyard");
        DialogueLua.SetItemField("BouquetBlue", "Count", 1);
        DialogueLua.SetItemField("Crown", "Count", 1);
        // As the conversation's SendMessage calls it, but a fault is thrown here rather than logged.
        typeof(InventoryBehavior).GetMethod("TakeLearProps", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(GameObject.Find("Inventory").GetComponent<InventoryBehavior>(), null);
        // Both item counts drop to 0, the CindyBlueFlowers flag is set and the inventory string is
        // emptied.
        Assert.Equal(0, DialogueLua.GetItemField("BouquetBlue", "Count").asInt);
        Assert.Equal(0, DialogueLua.GetItemField("Crown", "Count").asInt);
        Assert.True(DialogueLua.GetVariable("NPC.CindyBlueFlowers").asBool);
        Assert.Equal("", Lua("Inventory"));
    }

    [Fact]
    public void TheItemShelfLetsThePlayerChooseItemsToBring()
    {
        // With unlocks 0 and 2 the playbook is drawn white and the vent map black. Clicking both
        // takes only the playbook, leaving "3" remaining.
        StartDayWithUnlocks(0, 2);
        WalkTo("ItemShelf");
        Run("input Interact", "wait 3");
        ItemSelectPanel panel = Panel<ItemSelectPanel>();
        Assert.True(IsOpen(panel));
        Assert.Equal(PlayerState.Paused, K3.Edc.GetPlayerState());
        Assert.Equal(Color.white, ImageColor("SelectPlaybook/Playbook"));
        Assert.Equal(Color.black, ImageColor("SelectVentMap/VentMap"));
        Run("click SelectPlaybook", "click SelectVentMap", "wait 0.5");
        Assert.Equal(1, DialogueLua.GetItemField("Playbook", "Count").asInt);
        Assert.Equal(0, DialogueLua.GetItemField("VentMap", "Count").asInt);
        Assert.Equal("Playbook", Lua("Inventory"));
        Assert.Equal("3", Text("RemainingText"));
        Assert.Equal(Color.black, GameObject.Find("ShelfPlaybook").GetComponent<SpriteRenderer>().color);
        Run("click ItemSelectDoneButton", "wait 1");
        Assert.False(panel.gameObject.activeSelf);
        // Done leads into a conversation. Response1 then returns control, and the chosen item is
        // in the inventory.
        Assert.Equal(PlayerState.Dialogue, K3.Edc.GetPlayerState());
        Run("click Response1", "wait 1");
        Assert.Equal(PlayerState.Actionable, K3.Edc.GetPlayerState());
        Assert.Equal("Playbook", GameObject.Find("Inventory/Item1").GetComponent<ItemBehavior>().GetItem());
    }

    [Fact]
    public void TheMissionMapShowsEachMissionFromTheSave()
    {
        StartDayWithUnlocks(1);
        Run("input Pause", "wait 0.5", "click MissionMapButton", "wait 0.5");
        // With unlock 1, Carla's entry has a white icon and the teacher's a black one. Lily's
        // title stays hidden until the eight missions listed in her description are done.
        Assert.Equal("Carla's mission", Text("CarlaEntry/Title"));
        Assert.Equal(Color.white, ImageColor("CarlaEntry/ItemIcon"));
        Assert.Equal("Teacher's mission", Text("TeacherEntry/Title"));
        Assert.Equal(Color.black, ImageColor("TeacherEntry/ItemIcon"));
        Assert.Equal("?????????", Text("LilyEntry/Title"));
        Run("click CarlaEntry");
        Assert.Equal("What Carla wants done.", Text("MissionDescription"));
        Assert.Equal(Color.white, ImageColor("VictoryScreen"));
        Run("click LilyEntry");
        Assert.Equal("First finish: Teacher's mission, Carla's mission, Janitor's mission, Davey's mission, Emmy's mission, Felix's mission, Alice's mission, Nugget's mission.", Text("MissionDescription"));
    }

    [Fact]
    public void UnlockingAMonstermonShowsTheToastAndTheCollection()
    {
        StartDay();
        Run("send EnvironmentManager SetUnlockedMonstermon 3", "wait 1");
        // The toast slides to y 149 within a second and back to -50 three seconds later. The save
        // in slot 0 counts one monstermon.
        Assert.Equal(149f, GameObject.Find("UnlockPanel").GetComponent<RectTransform>().anchoredPosition.y, 1);
        Assert.True(GameObject.Find("SFXManager/getItem").GetComponent<AudioSource>().isPlaying);
        Assert.True(SaveLoadFile.LoadGame(0).monstermon[3]);
        Assert.Equal(1, SaveLoadFile.LoadGame(0).TotalMonstermon());
        Run("wait 3");
        Assert.Equal(-50f, GameObject.Find("UnlockPanel").GetComponent<RectTransform>().anchoredPosition.y, 1);
        Run("input Pause", "wait 0.5", "click MonstermonButton", "wait 0.5");
        Assert.Equal(Color.white, ImageColor("Monstermon3/ButtonColor/ButtonBorder/Image"));
        Assert.Equal(Color.black, ImageColor("Monstermon0/ButtonColor/ButtonBorder/Image"));
        // Exclamation3 marks the entry as new. Leaving the collection through its back button
        // clears newMonstermon[3] in the save.
        Assert.True(GameObject.Find("Exclamation3").GetComponent<TMP_Text>().enabled);
        Run("click Monstermon3");
        Assert.StartsWith("Bloaty<br>", Text("InfoText"));
        Run("click MonstermonBackButton", "wait 0.5");
        Assert.False(SaveLoadFile.LoadGame(0).newMonstermon[3]);
    }

    [Fact]
    public void DyingShowsTheDeathPanelAndTryAgainRestartsThePeriod()
    {
        StartDay();
        ChangePeriod("SchoolyardTime", "Schoolyard");
        Run("input Eat", "wait 1", "send Player CallDeath Bird", "wait 1");
        Assert.True(IsOpen(Panel<DeathPanel>()));
        Assert.Equal("You died: Bird.", Text("DeathMessage"));
        Assert.NotNull(GameObject.Find("MonstermonDeathPanel"));
        // The Bird death key also unlocks cockatester, which is why the monstermon death panel
        // appears.
        Assert.True(SaveLoadFile.LoadGame(0).monstermon[(int)MonstermonList.cockatester]);
        Run("click TryAgainButton", "wait 3");
        Assert.False(Panel<DeathPanel>().gameObject.activeSelf);
        // Try Again restarts the same period, with the apple eaten earlier undone.
        Assert.Equal("0", Lua("Apples"));
        Assert.Equal(TimePeriod.SchoolyardTime, K3.Edc.GetCurrentTime());
        Assert.Equal(PlayerState.Actionable, K3.Edc.GetPlayerState());
    }

    [Fact]
    public void PauseIsRefusedInMorningTimeInTheSchoolyardAtTheEndAndWhenDead()
    {
        StartDay();
        // In both of these period and room pairs the pause input is refused, so the game keeps
        // running at time scale 1.
        foreach (string period in new[] { "MorningTime Classroom", "EndTime Schoolyard" })
        {
            Run("send EnvironmentManager ChangeTimePeriod " + period, "wait 3", "input Pause", "wait 0.5");
            Assert.NotEqual(PlayerState.Paused, K3.Edc.GetPlayerState());
            Assert.Equal(1f, Time.timeScale);
            Assert.False(Panel<PauseUIPanel>().gameObject.activeSelf);
        }
        // Still in EndTime, moving to the hallway lets pause work again, so the refusal depends on
        // the room as well as the period.
        Run("send EnvironmentManager ChangeRoom Hallway", "wait 2", "input Pause", "wait 0.5");
        Assert.Equal(PlayerState.Paused, K3.Edc.GetPlayerState());
        // The game is unpaused first, then the player dies and pause is tried once more; the state
        // must stay Dead with no pause panel.
        Run("input Pause", "wait 0.5", "send Player CallDeath Gator", "wait 1", "input Pause", "wait 0.5");
        Assert.Equal(PlayerState.Dead, K3.Edc.GetPlayerState());
        Assert.False(Panel<PauseUIPanel>().gameObject.activeSelf);
    }

    [Fact]
    public void PausingInASubPanelStepsBackToItsParent()
    {
        StartDay();
        // Pause steps back one level at a time: from video to options, then to the pause menu,
        // then to the game.
        Run("input Pause", "wait 0.5", "click OptionsButton", "wait 0.5", "click VideoButton", "wait 0.5", "input Pause", "wait 0.5");
        Assert.True(IsOpen(GameObject.Find("OptionsPanel").GetComponent<UIPanel>()));
        Assert.False(Panel<VideoOptionsUIPanel>().gameObject.activeSelf);
        Run("input Pause", "wait 0.5");
        Assert.True(IsOpen(Panel<PauseUIPanel>()));
        Assert.Equal(PlayerState.Paused, K3.Edc.GetPlayerState());
        Run("input Pause", "wait 0.5");
        Assert.Equal(PlayerState.Actionable, K3.Edc.GetPlayerState());
    }

    [Fact]
    public void RestartOffersOnlyThePeriodsReachedAndNoneInTheBedroom()
    {
        StartDay();
        Run("input Pause", "wait 0.5", "click RestartButton", "wait 0.5");
        // In the bedroom the restart button cannot be clicked, so the restart panel never opens.
        Assert.False(GameObject.Find("RestartButton").GetComponent<Button>().interactable);
        Assert.False(Panel<RestartUIPanel>().gameObject.activeSelf);
        Run("input Pause", "wait 0.5");
        ChangePeriod("SchoolyardTime", "Schoolyard");
        ChangePeriod("LunchTime", "Cafeteria");
        Run("input Pause", "wait 0.5", "click RestartButton", "wait 0.5");
        // After SchoolyardTime and LunchTime have been reached, both show up but RecessTime does
        // not, and the current period's button is selected.
        Assert.NotNull(GameObject.Find("RestartSchoolyardTime"));
        Assert.Same(GameObject.Find("RestartLunchTime"), UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject);
        Assert.Null(GameObject.Find("RestartRecessTime"));
        Run("click RestartBackButton", "wait 0.5");
        Assert.True(IsOpen(Panel<PauseUIPanel>()));
        Assert.False(Panel<RestartUIPanel>().gameObject.activeSelf);
    }

    [Fact]
    public void TheItemSelectTakesOnlyUnlockedItemsAndAtMostFour()
    {
        StartDayWithUnlocks(0, 1, 2, 3, 4);
        WalkTo("ItemShelf");
        // Clicking the car remote takes nothing, so all four slots remain free.
        Run("input Interact", "wait 3", "click SelectCarRemote");
        Assert.Equal("4", Text("RemainingText"));
        // The first four picks fill the limit. The fifth, WhiteFlower, is refused with the failed
        // sound and its count stays 0.
        Run("click SelectPlaybook", "click SelectVentMap", "click SelectMop", "click SelectGatorNugget", "click SelectWhiteFlower");
        Assert.Equal(0, DialogueLua.GetItemField("WhiteFlower", "Count").asInt);
        Assert.Equal("0", Text("RemainingText"));
        Assert.True(GameObject.Find("SFXManager/failed").GetComponent<AudioSource>().isPlaying);
        // Clicking a chosen item again puts it back: count 0, one slot free and the shelf sprite
        // white again.
        Run("click SelectMop", "wait 0.5");
        Assert.Equal(0, DialogueLua.GetItemField("Mop", "Count").asInt);
        Assert.Equal("1", Text("RemainingText"));
        Assert.Equal(Color.white, GameObject.Find("ShelfMop").GetComponent<SpriteRenderer>().color);
        // The pause key closes it too, without freezing the game.
        Run("input Pause", "wait 0.5");
        Assert.False(Panel<ItemSelectPanel>().gameObject.activeSelf);
        Assert.Equal(1f, Time.timeScale);
        Run("click Response1", "wait 1", "input Interact", "wait 3");
        // The shelf reopens with the earlier choice kept: one slot free and the items listed in
        // the order they were picked, without the returned mop.
        Assert.Equal("1", Text("RemainingText"));
        Assert.Equal("Playbook,VentMap,GatorNugget", Lua("Inventory"));
    }

    [Fact]
    public void TheDeathKeyPicksTheHeadlineAndUnlocksOnlyANewMonstermon()
    {
        SaveData save = new SaveData(0) { newFile = false };
        // Gatonay is already owned before the Gator death, so there is no monstermon panel and the
        // headline is the generic "You Died".
        save.monstermon[(int)MonstermonList.gatonay] = true;
        save.SaveGame();
        StartDay();
        ChangePeriod("SchoolyardTime", "Schoolyard");
        Run("send Player CallDeath Gator", "wait 1");
        Assert.Null(GameObject.Find("MonstermonDeathPanel"));
        Assert.Equal("You Died", Text("YouDiedText"));
        Run("click TryAgainButton", "wait 3", "send Player CallDeath DaveyDeath", "wait 1");
        // The DaveyDeath key sets its own headline.
        Assert.Equal("Davey Died", Text("YouDiedText"));
        Run("click TryAgainButton", "wait 3", "send Player CallDeath AlcoveRabbit", "wait 1");
        Assert.NotNull(GameObject.Find("MonstermonDeathPanel"));
        // AlcoveRabbit unlocks a new one, taking the total from 1 to 2.
        Assert.Equal(2, SaveLoadFile.LoadGame(0).TotalMonstermon());
    }

    [Fact]
    public void ADeathMarkedForThePreviousPeriodRestartsThatPeriod()
    {
        StartDay();
        ChangePeriod("SchoolyardTime", "Schoolyard");
        ChangePeriod("MorningTime", "Classroom");
        // The mark is set while in MorningTime, so Try Again goes back to SchoolyardTime. A second
        // death there restarts that same period instead of stepping back again.
        Panel<DeathPanel>().SetResetToPreviousTime();
        Run("send Player CallDeath Bird", "wait 1", "click TryAgainButton", "wait 3");
        Assert.Equal(TimePeriod.SchoolyardTime, K3.Edc.GetCurrentTime());
        Assert.Equal("Schoolyard", Lua("CurrentLocation"));
        Run("send Player CallDeath Bird", "wait 1", "click TryAgainButton", "wait 3");
        Assert.Equal(TimePeriod.SchoolyardTime, K3.Edc.GetCurrentTime());
    }
}
