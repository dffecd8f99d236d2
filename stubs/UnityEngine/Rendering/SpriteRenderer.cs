// Stand-in for the Unity engine: SpriteRenderer and Sprite (holders, nothing is drawn).
namespace UnityEngine
{
    public class Sprite : Object
    {
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }

        public Color color { get; set; } = new Color(1f, 1f, 1f, 1f);

        public bool flipX { get; set; }
    }
}
