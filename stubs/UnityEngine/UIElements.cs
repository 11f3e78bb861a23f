// Stand-in for Unity's UIElements namespace (UnityEngine.UIElements): imported by the code, none of its types used.
namespace UnityEngine.UIElements
{
    // Placeholder so that the namespace exists.
    internal static class Placeholder { }
}
