// Stand-in for Pixel Crushers Common's SaveSystem (PixelCrushers): the Dialogue System's Lua state saved per slot to save_N.json in Application.persistentDataPath.
using System;
using System.Collections;
using System.IO;
using UnityEngine;

namespace PixelCrushers
{
    public class SaveSystem : MonoBehaviour
    {
        private static SaveSystem m_instance;

        public static event Action saveDataApplied;

        private static SaveSystem instance
        {
            get
            {
                if (m_instance == null) m_instance = FindObjectOfType<SaveSystem>();
                if (m_instance == null)
                {
                    GameObject go = new GameObject("Save System");
                    DontDestroyOnLoad(go);
                    m_instance = go.AddComponent<SaveSystem>();
                }
                return m_instance;
            }
        }

        private static string SlotPath(int slotNumber)
        {
            return Path.Combine(Application.persistentDataPath, "save_" + slotNumber + ".json");
        }

        // Records the Lua state at the end of the frame, as the Save System does.
        public static void SaveToSlot(int slotNumber)
        {
            instance.StartCoroutine(SaveAtEndOfFrame(slotNumber));
        }

        private static IEnumerator SaveAtEndOfFrame(int slotNumber)
        {
            yield return new WaitForEndOfFrame();
            DialogueSystem.DialogueManager.EnsureInitialized();
            string path = SlotPath(slotNumber);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, DialogueSystem.Lua.SaveState());
        }

        // Resets Lua to the database's initial values, applies the slot's saved tables, then raises saveDataApplied.
        public static void LoadFromSlot(int slotNumber)
        {
            string path = SlotPath(slotNumber);
            if (!File.Exists(path))
            {
                Debug.LogWarning("Save System: no saved game in slot " + slotNumber);
                return;
            }
            string json = File.ReadAllText(path);
            DialogueSystem.DialogueSystemController dm = DialogueSystem.DialogueManager.instance;
            if (dm != null) dm.ResetDatabase(DialogueSystem.DatabaseResetOptions.KeepAllLoaded);
            DialogueSystem.Lua.LoadState(json);
            if (saveDataApplied != null) saveDataApplied();
        }
    }
}
