// Stand-in for the Unity engine: Gizmos (editor drawing; no effect).
namespace UnityEngine
{
    /// <summary>
    /// Draws nothing, unlike Unity, which draws in the Scene view.
    /// </summary>
    public static class Gizmos
    {
        public static Color color { get; set; } = new Color(1f, 1f, 1f, 1f);

        public static void DrawLine(Vector3 from, Vector3 to)
        {
        }

        public static void DrawSphere(Vector3 center, float radius)
        {
        }

        public static void DrawWireSphere(Vector3 center, float radius)
        {
        }

        public static void DrawCube(Vector3 center, Vector3 size)
        {
        }
    }
}
