// Stand-in for the Pixel Crushers wrapper classes (PixelCrushers.Wrappers, PixelCrushers.DialogueSystem.Wrappers): same-named subclasses for scene use.
// Only wrappers that no src/ file importing both namespaces names are defined here, so no name becomes ambiguous.
namespace PixelCrushers.Wrappers
{
    public class UIPanel : PixelCrushers.UIPanel { }
    public class TextTable : PixelCrushers.TextTable { }
}

namespace PixelCrushers.DialogueSystem.Wrappers
{
    public class DialogueSystemController : PixelCrushers.DialogueSystem.DialogueSystemController { }
    public class StandardDialogueUI : PixelCrushers.DialogueSystem.StandardDialogueUI { }
    public class StandardUISubtitlePanel : PixelCrushers.DialogueSystem.StandardUISubtitlePanel { }
    public class DialogueSystemTrigger : PixelCrushers.DialogueSystem.DialogueSystemTrigger { }
}
