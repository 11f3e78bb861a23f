// Stand-in for Febucci Text Animator's tag markers (Febucci.UI.Core.Parsing).
namespace Febucci.UI.Core.Parsing
{
    public class ActionMarker
    {
        public string[] parameters;

        public ActionMarker(params string[] parameters) { this.parameters = parameters ?? new string[0]; }
    }

    public class EventMarker
    {
        public string name;

        public EventMarker(string name) { this.name = name; }
    }
}
