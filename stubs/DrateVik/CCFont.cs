// Replacement of the DrateVik.TextBox bitmap-font asset (no registry serves it): the members the game calls.
using System;
using UnityEngine;

namespace DrateVik.TextBox
{
    /// <summary>
    /// A bitmap font: glyph metrics and atlas coordinates per character, ASCII by code and the
    /// others by id.
    /// </summary>
    public class CCFont : ScriptableObject
    {
        [Serializable]
        public class Char
        {
            public int id;
            public float advance;
            public float width;
            public float height;
            public float xOffset;
            public float yOffset;
            public float uMin;
            public float uMax;
            public float vMin;
            public float vMax;
            public string kerningChars = "";
            public float[] kerningOffsets = new float[0];

            /// <summary>
            /// The advance to the next character, with the kerning offset for that pair.
            /// </summary>
            public float AdvanceWithKerning(char next)
            {
                int i = kerningChars.IndexOf(next);
                return i >= 0 && i < kerningOffsets.Length ? advance + kerningOffsets[i] : advance;
            }
        }

        public float baseline;
        public float spaceAdvance;
        public bool supportsKerning;
        public Char[] asciiChars = new Char[0];
        public Char[] otherChars = new Char[0];

        public Char this[char c]
        {
            get
            {
                if (c < asciiChars.Length && asciiChars[c] != null)
                    return asciiChars[c];
                foreach (Char other in otherChars)
                {
                    if (other.id == c)
                        return other;
                }
                return null;
            }
        }

        public bool HasChar(char c)
        {
            return this[c] != null;
        }
    }
}
