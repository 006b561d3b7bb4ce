// Stand-in of Unity (Gizmos): not the real engine; only what src/ uses.
namespace UnityEngine
{
    // Nothing is drawn in the stand-in.
    public static class Gizmos
    {
        public static Color color = Color.white;
        public static void DrawLine(Vector3 from, Vector3 to) { }
    }
}
