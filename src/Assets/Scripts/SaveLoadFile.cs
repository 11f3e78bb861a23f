/*
 * Stores each slot's SaveData as JSON in file<N>.json under Application.persistentDataPath;
 * LoadGame gives a new SaveData for a slot with no file, and EraseData removes the file.
 */
using System.IO;
using System.Text.Json;
using UnityEngine;

public static class SaveLoadFile
{
    /// <summary>
    /// IncludeFields makes System.Text.Json write and read public fields, which it skips by
    /// default.
    /// </summary>
    private static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };

    private static string FilePath(int file)
    {
        return Path.Combine(Application.persistentDataPath, "file" + file + ".json");
    }

    public static void SaveGame(SaveData data)
    {
        Directory.CreateDirectory(Application.persistentDataPath);
        File.WriteAllText(FilePath(data.file), JsonSerializer.Serialize(data, options));
    }

    public static SaveData LoadGame(int file)
    {
        if (!File.Exists(FilePath(file)))
        {
            return new SaveData(file);
        }
        SaveData data = JsonSerializer.Deserialize<SaveData>(File.ReadAllText(FilePath(file)), options);
        // The slot number is taken from the file name, not from the JSON.
        data.file = file;
        return data;
    }

    public static void EraseData(int file)
    {
        File.Delete(FilePath(file));
    }
}
