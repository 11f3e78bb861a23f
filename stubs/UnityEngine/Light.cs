// Stand-in for Unity's Light (UnityEngine): a component that is switched on and off (enabled).
namespace UnityEngine
{
    public class Light : Behaviour { }
}
