// Stand-in for the Pixel Crushers wrapper classes (PixelCrushers.Wrappers, PixelCrushers.DialogueSystem.Wrappers): same-named subclasses for scene use.
// Only wrappers that no src/ file importing both namespaces names are defined here, so no name becomes ambiguous.
namespace PixelCrushers.Wrappers
{
    public class UIPanel : PixelCrushers.UIPanel { }
    public class TextTable : PixelCrushers.TextTable { }
}

namespace PixelCrushers.DialogueSystem.Wrappers
{
    // Only lets src's `using PixelCrushers.DialogueSystem.Wrappers;` resolve; nothing from the namespace is used.
    internal static class NamespacePlaceholder { }
}
