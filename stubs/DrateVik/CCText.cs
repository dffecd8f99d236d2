// Replacement of the DrateVik.TextBox text mesh (no registry serves it): the members the game calls.
using UnityEngine;

namespace DrateVik.TextBox
{
    /// <summary>
    /// A text laid out as a mesh, four vertices for each visible character.
    /// </summary>
    public class CCText
    {
        public string text = "";
        public Vector3[] vertices;
        public Color[] colors;
        public Vector3 minBounds;
        public Vector3 maxBounds;
        public Mesh mesh;

        public int Length
        {
            get { return text.Length; }
        }

        public char this[int index]
        {
            get { return text[index]; }
        }
    }
}
