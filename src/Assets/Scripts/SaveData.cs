/*
 * Holds one save slot's state in serializable form: its file number, its day, its unlock flags,
 * and for each Monstermon whether it is collected and whether it is new. SaveGame hands the whole
 * object to SaveLoadFile.SaveGame.
 */
using System;

[Serializable]
public class SaveData
{
    public int file;
    public bool newFile = true;
    public bool monstermonTutorial;
    public bool endedTheWorld;
    public int Day = 1;
    public bool[] unlocks = new bool[9];
    public bool[] monstermon = new bool[50];
    public bool[] newMonstermon = new bool[50];

    public SaveData(int file)
    {
        this.file = file;
        // Every Monstermon starts out marked new, so each one stays flagged until something clears
        // it.
        for (int i = 0; i < newMonstermon.Length; i++)
        {
            newMonstermon[i] = true;
        }
    }

    public void SaveGame()
    {
        SaveLoadFile.SaveGame(this);
    }

    public int TotalMonstermon()
    {
        // Counts the true entries of monstermon, so a fresh save gives 0.
        int total = 0;
        foreach (bool collected in monstermon)
        {
            if (collected)
            {
                total++;
            }
        }
        return total;
    }
}
