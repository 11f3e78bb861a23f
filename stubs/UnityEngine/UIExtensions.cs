// Stand-in for Unity UI Extensions' EasingCore namespace (UnityEngine.UI.Extensions.EasingCore).
namespace UnityEngine.UI.Extensions.EasingCore
{
    // Only lets src's `using UnityEngine.UI.Extensions.EasingCore;` resolve; nothing from the namespace is used.
    internal static class NamespacePlaceholder { }
}
