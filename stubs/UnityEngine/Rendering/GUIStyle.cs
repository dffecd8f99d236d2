// Stand-in for the Unity engine: GUIStyle and GUIStyleState (values kept, nothing is drawn) and TextAnchor.
namespace UnityEngine
{
    /// <summary>
    /// Styles here only hold values, and nothing reads them to draw, so alignment, font and colors
    /// have no visible effect.
    /// </summary>
    public enum TextAnchor
    {
        UpperLeft = 0,
        UpperCenter = 1,
        UpperRight = 2,
        MiddleLeft = 3,
        MiddleCenter = 4,
        MiddleRight = 5,
        LowerLeft = 6,
        LowerCenter = 7,
        LowerRight = 8
    }

    public class GUIStyleState
    {
        public Texture2D background { get; set; }

        public Color textColor { get; set; } = new Color(0f, 0f, 0f, 1f);
    }

    public class GUIStyle
    {
        public GUIStyle()
        {
            normal = new GUIStyleState();
        }

        public GUIStyle(GUIStyle other)
        {
            normal = new GUIStyleState();
            if (other == null)
            {
                return;
            }
            if (other.normal != null)
            {
                normal.background = other.normal.background;
                normal.textColor = other.normal.textColor;
            }
            alignment = other.alignment;
            fontSize = other.fontSize;
            fontStyle = other.fontStyle;
        }

        public GUIStyleState normal { get; set; }

        public TextAnchor alignment { get; set; } = TextAnchor.UpperLeft;

        public int fontSize { get; set; }

        public FontStyle fontStyle { get; set; } = FontStyle.Normal;
    }
}
