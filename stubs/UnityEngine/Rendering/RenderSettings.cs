// Stand-in for the Unity engine: RenderSettings (scene lighting and fog values, kept for read-back) and FogMode.
namespace UnityEngine
{
    public enum FogMode
    {
        Linear = 1,
        Exponential = 2,
        ExponentialSquared = 3
    }

    public static class RenderSettings
    {
        public static Color ambientLight { get; set; } = new Color(0.2f, 0.2f, 0.2f, 1f);

        public static bool fog { get; set; }

        public static Color fogColor { get; set; } = new Color(0.5f, 0.5f, 0.5f, 1f);

        public static FogMode fogMode { get; set; } = FogMode.ExponentialSquared;

        public static float fogStartDistance { get; set; }

        public static float fogEndDistance { get; set; } = 300f;
    }
}
