// Stand-in for Amazing Assets' Terrain To Mesh namespace (AmazingAssets.TerrainToMesh).
namespace AmazingAssets.TerrainToMesh
{
    // Only lets src's `using AmazingAssets.TerrainToMesh;` resolve; nothing from the namespace is used.
    internal static class NamespacePlaceholder { }
}
