// Stand-in for UnityEngine.Gizmos: a plain stand-in written from this program's callers.
// Gizmos are editor drawing; nothing is drawn here, the colour and matrix are kept.
namespace UnityEngine
{
    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawRay(Vector3 from, Vector3 direction) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }
}
