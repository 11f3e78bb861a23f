// Stand-in for Unity's Application and SystemLanguage (UnityEngine): data folders, language, quitting.
using System;
using System.Globalization;
using System.IO;

namespace UnityEngine
{
    public enum SystemLanguage { English, Turkish }

    public static class Application
    {
        public static string persistentDataPath
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
                if (string.IsNullOrEmpty(dir))
                    dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", "kindergarten");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }

        public static string dataPath { get { return Path.Combine(AppContext.BaseDirectory, "Assets"); } }

        public static SystemLanguage systemLanguage
        {
            get { return CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "tr" ? SystemLanguage.Turkish : SystemLanguage.English; }
        }

        public static int targetFrameRate { get; set; } = -1;

        // The program that runs the game ends when it hears of it.
        public static event Action quitting;

        /// <summary>
        /// Unlike Unity, Quit ends nothing itself; it only saves PlayerPrefs and raises quitting.
        /// </summary>
        public static void Quit()
        {
            PlayerPrefs.Save();
            quitting?.Invoke();
        }
    }
}
