/*
 * Tests of the title screen that boot the game, wait for the TitleScreen scene and click its menu
 * buttons. They check the file slots, choosing a file, erasing with confirmation and quitting.
 * Saves written before Boot.Start fill the slots the menu shows.
 */
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class TitleScreenTests : GameTest
{
    static string Text(string path) => GameObject.Find(path).GetComponent<TMP_Text>().text;

    [Fact]
    public void BootRunsTheIntroAndShowsEachFile()
    {
        // Save index 1 appears as File2, one slot higher than its index. Day 3 shows as "Wednesday
        // #3", and one monstermon flag gives "1/50".
        new SaveData(1) { newFile = false, Day = 3, monstermon = { [4] = true } }.SaveGame();
        Boot.Start();
        Run("wait 4");
        Assert.Equal("TitleScreen", SceneManager.GetActiveScene().name);
        Assert.NotNull(GameObject.Find("MainMenuPanel/PlayButton"));
        AudioSource music = GameObject.Find("SFXManager/Music").GetComponent<AudioSource>();
        Assert.True(music.isPlaying);
        Assert.Equal("TitleScreen", music.clip.name);
        Run("click PlayButton");
        Assert.NotNull(GameObject.Find("File1/EmptyFile"));
        Assert.Equal("Wednesday #3", Text("File2/UsedFile/WednesdayText"));
        Assert.Equal("1/50", Text("File2/UsedFile/MonstermonText"));
    }

    [Fact]
    public void ChoosingAFileStartsTheGameOnIt()
    {
        Boot.Start();
        Run("wait 4", "click PlayButton", "click File2", "wait 0.5");
        // Clicking File2 stores 1, the save index, not the slot's name number.
        Assert.Equal(1, PlayerPrefs.GetInt("ActiveFile"));
        Assert.True(GameObject.Find("SFXManager/Music").GetComponent<AudioSource>().volume < 1f);
        Assert.Null(GameObject.Find("FileSelectPanel"));
    }

    [Fact]
    public void EraseAsksFirstAndOnlyYesErases()
    {
        new SaveData(0) { newFile = false, Day = 2 }.SaveGame();
        Boot.Start();
        Run("wait 4", "click PlayButton", "click EraseButton");
        // In erase mode, the file text turns red before a file is picked.
        Assert.Equal(Color.red, GameObject.Find("File1/FileText").GetComponent<TMP_Text>().color);
        Run("click File1");
        Assert.Equal("Erase file 1? Are you sure?", Text("AreYouSurePanel/AreYouSureText"));
        Run("click NoButton");
        // Answering No leaves the save from before boot in place.
        Assert.False(SaveLoadFile.LoadGame(0).newFile);
        Run("click EraseButton", "click File1", "click YesButton");
        Assert.True(SaveLoadFile.LoadGame(0).newFile);
        Assert.NotNull(GameObject.Find("File1/EmptyFile"));
    }

    [Fact]
    public void QuitEndsTheProgram()
    {
        bool quit = false;
        // The handler records that Unity raised the quitting event after the Quit button.
        Application.quitting += () => quit = true;
        Boot.Start();
        Run("wait 4", "click QuitButton", "wait 1.1");
        Assert.True(quit);
    }
}
