// Stand-in for Unity's ScriptableObject (UnityEngine): data assets created in code.
using System;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        internal static readonly System.Collections.Generic.List<ScriptableObject> heldAssets = new System.Collections.Generic.List<ScriptableObject>();

        internal static void Enable(ScriptableObject so)
        {
            Engine.Send(so, "Awake");
            Engine.Send(so, "OnEnable");
        }

        public static T CreateInstance<T>() where T : ScriptableObject
        {
            var so = (T)Activator.CreateInstance(typeof(T), true);
            so.name = "";
            SerializedFields.Fill(so);
            Engine.assets.Add(so);
            // A scene's assets are loaded with their fields, before the scene's objects wake.
            if (Engine.holdAwake > 0) heldAssets.Add(so);
            else Enable(so);
            return so;
        }
    }
}
