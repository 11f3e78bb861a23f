// Stand-in for CodeMonkey's utilities namespace (CodeMonkey.Utils).
namespace CodeMonkey.Utils
{
    // Only lets src's `using CodeMonkey.Utils;` resolve; nothing from the namespace is used.
    internal static class NamespacePlaceholder { }
}
