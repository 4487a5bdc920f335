// Stand-in for the UnityEditor namespace (Unity editor, not rebuilt): files import it outside #if UNITY_EDITOR but take no type from it.
namespace UnityEditor
{
    internal static class NamespaceMarker
    {
    }
}
