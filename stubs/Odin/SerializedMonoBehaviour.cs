// Stand-in for Odin Inspector's serialized base classes (Sirenix.OdinInspector).
using UnityEngine;

namespace Sirenix.OdinInspector
{
    // Odin's extra serialization (dictionaries never null) is done by the engine stand-in's loader (SerializedFields),
    // which recognises these base classes by their namespace.
    public class SerializedMonoBehaviour : MonoBehaviour
    {
    }

    public class SerializedScriptableObject : ScriptableObject
    {
    }
}
