// Stand-in for Quantum Console's namespace (QFSW.QC).
namespace QFSW.QC
{
    // Only lets src's `using QFSW.QC;` resolve; nothing from the namespace is used.
    internal static class NamespacePlaceholder { }
}
