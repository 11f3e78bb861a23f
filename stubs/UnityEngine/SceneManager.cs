// Stand-in for Unity's SceneManager and Scene (UnityEngine.SceneManagement): scenes are builders registered by the host.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        readonly string sceneName;
        internal Scene(string name) { sceneName = name; }
        public string name { get { return sceneName; } }
    }

    public static class SceneManager
    {
        static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        static string active = "";
        static string pending;

        public static void AddBuilder(string sceneName, Action build) { builders[sceneName] = build; }

        public static Scene GetActiveScene() { return new Scene(active); }

        /// <summary>
        /// Only a scene name is taken here; Unity's LoadScene also accepts a build index and a load
        /// mode.
        /// </summary>
        public static void LoadScene(string sceneName)
        {
            if (!builders.ContainsKey(sceneName))
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings.");
                return;
            }
            pending = sceneName;
        }

        internal static void RunPendingLoad()
        {
            if (pending == null) return;
            string sceneName = pending;
            pending = null;
            foreach (var go in Engine.objects.ToArray())
                if (!go.destroyed && go.transform.parent is null && !go.dontDestroyOnLoad) Engine.DestroyNow(go);
            active = sceneName;
            Debug.Log("Scene loaded: " + sceneName);
            Engine.holdAwake++;
            try { builders[sceneName](); }
            finally { Engine.holdAwake--; }
            foreach (var so in ScriptableObject.heldAssets.ToArray()) ScriptableObject.Enable(so);
            ScriptableObject.heldAssets.Clear();
            foreach (var go in Engine.objects.ToArray())
                if (!go.destroyed && go.transform.parent is null) Engine.SyncTree(go);
        }

        internal static void ResetState() { active = ""; pending = null; }
    }
}
