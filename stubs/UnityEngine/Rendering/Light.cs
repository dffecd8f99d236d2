// Stand-in for the Unity engine: Light (a holder of its settings, no lighting) and LightShadows.
namespace UnityEngine
{
    public enum LightShadows
    {
        None = 0,
        Hard = 1,
        Soft = 2
    }

    public class Light : Behaviour
    {
        public float intensity { get; set; } = 1f;

        public Color color { get; set; } = new Color(1f, 1f, 1f, 1f);

        public float range { get; set; } = 10f;

        public LightShadows shadows { get; set; } = LightShadows.None;
    }
}
