// Stand-in for the Unity engine: Projector (a holder of its settings, projects nothing).
namespace UnityEngine
{
    public class Projector : Behaviour
    {
        public float farClipPlane { get; set; } = 100f;

        public int ignoreLayers { get; set; }

        public Material material { get; set; }
    }
}
