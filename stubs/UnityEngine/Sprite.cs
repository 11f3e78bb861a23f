// Stand-in for Unity's Sprite and Material assets (UnityEngine): blank placeholders with a name.
namespace UnityEngine
{
    // Missing art: `new Sprite("Name")` makes a blank placeholder sprite.
    public class Sprite : Object
    {
        public Sprite(string name = "Sprite") { this.name = name; }
    }

    public class Material : Object
    {
        public Vector2 mainTextureOffset;

        public Material(string name = "Material") { this.name = name; }
    }
}
