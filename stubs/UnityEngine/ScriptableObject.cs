// Stand-in for Unity's ScriptableObject (UnityEngine): data assets created in code.
using System;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            var so = (T)Activator.CreateInstance(typeof(T), true);
            so.name = "";
            SerializedFields.Fill(so);
            Engine.assets.Add(so);
            Engine.Send(so, "Awake");
            Engine.Send(so, "OnEnable");
            return so;
        }
    }
}
