// Stand-in for Unity's serialization loader (UnityEngine, internal API): fills serialized fields and lets scene builders set them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
    public static class SerializedFields
    {
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        public static void Set(object target, string fieldName, object value)
        {
            for (var t = target.GetType(); t != null; t = t.BaseType)
            {
                var f = t.GetField(fieldName, Flags);
                if (f == null) continue;
                f.SetValue(target, value);
                return;
            }
            throw new MissingFieldException(target.GetType().FullName, fieldName);
        }

        // Leaves no serialized string, [Serializable] class, UnityEvent, list or array null, as Unity's loader does.
        internal static void Fill(object target) { Fill(target, 0); }

        static void Fill(object target, int depth)
        {
            // Nested classes are filled only down to depth 7 here, while Unity's serializer allows
            // ten levels.
            if (depth > 7) return;
            bool odin = false;
            for (var t = target.GetType(); t != null; t = t.BaseType) if (t.Namespace == "Sirenix.OdinInspector") odin = true;
            for (var t = target.GetType(); t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(Flags))
                {
                    if (f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                    if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                    if (f.GetValue(target) != null) continue;
                    object v = Create(f.FieldType, odin);
                    if (v == null) continue;
                    f.SetValue(target, v);
                    if (IsSerializableClass(f.FieldType)) Fill(v, depth + 1);
                }
        }

        static object Create(Type ft, bool odin)
        {
            if (ft == typeof(string)) return "";
            if (ft.IsArray) return Array.CreateInstance(ft.GetElementType(), 0);
            if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(ft);
            if (typeof(UnityEventBase).IsAssignableFrom(ft) && !ft.IsAbstract) return Activator.CreateInstance(ft);
            if (IsSerializableClass(ft)) return Activator.CreateInstance(ft, true);
            // Unity itself never serializes dictionaries. This stub creates them only for types
            // that derive from an Odin Inspector class.
            if (odin && ft.IsGenericType && typeof(IDictionary).IsAssignableFrom(ft) && !ft.IsAbstract) return Activator.CreateInstance(ft);
            return null;
        }

        static bool IsSerializableClass(Type ft)
        {
            return ft.IsClass && !ft.IsAbstract && ft.IsDefined(typeof(SerializableAttribute), false) && !typeof(Object).IsAssignableFrom(ft)
                && ft.Assembly != typeof(object).Assembly && !ft.IsGenericTypeDefinition
                && ft.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null;
        }
    }
}
