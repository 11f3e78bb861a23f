// Stand-in for Febucci Text Animator's tag markers (Febucci.UI.Core.Parsing).
namespace Febucci.UI.Core.Parsing
{
    public class ActionMarker
    {
        public string[] parameters;
    }

    public class EventMarker
    {
        public string name;
    }
}
