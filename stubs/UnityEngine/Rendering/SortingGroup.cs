// Stand-in for Unity's SortingGroup (UnityEngine.Rendering): holds its sorting layer and order.
namespace UnityEngine.Rendering
{
    public class SortingGroup : Behaviour
    {
        public string sortingLayerName = "Default";
        public int sortingOrder;
        public bool sortAtRoot;
    }
}
