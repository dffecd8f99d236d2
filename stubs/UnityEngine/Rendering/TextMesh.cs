// Stand-in for the Unity engine: TextMesh (keeps its text and style, draws nothing) and FontStyle.
namespace UnityEngine
{
    public enum FontStyle
    {
        Normal = 0,
        Bold = 1,
        Italic = 2,
        BoldAndItalic = 3
    }

    public class TextMesh : Component
    {
        public string text { get; set; } = "";

        public FontStyle fontStyle { get; set; } = FontStyle.Normal;

        public Color color { get; set; } = new Color(1f, 1f, 1f, 1f);
    }
}
