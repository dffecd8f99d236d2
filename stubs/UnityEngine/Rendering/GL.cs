// Stand-in for the Unity engine: GL immediate-mode calls (no effect, nothing is drawn).
namespace UnityEngine
{
    public static class GL
    {
        public static void PushMatrix()
        {
        }

        public static void PopMatrix()
        {
        }

        public static void LoadOrtho()
        {
        }

        public static void LoadPixelMatrix(float left, float right, float bottom, float top)
        {
        }

        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor, float depth = 1f)
        {
        }
    }
}
