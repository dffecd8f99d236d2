/*
 * Text element that word-wraps its string to MaxWidth using the glyph metrics of a CCFont scaled
 * by Scale. Rebuild replaces the last space before an overflowing glyph with a line break and
 * measures the result. The Text getter then returns the wrapped string and RenderRect its size,
 * and changing Text, MaxWidth, Scale or Position triggers a new pass.
 */
using System;
using System.Text;
using DrateVik.TextBox;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.GUI.Html
{
    internal class RenderText : RenderElement
    {

        #region public members

        public float MaxWidth { get { return _maxWidth; } set { _dirty |= (_maxWidth != value); _maxWidth = value; } }

        public CCFont Font { get { return _font; } }

        public string Text
        {
            get { if (_dirty) _Rebuild(); return _textBuild; }
            set { _dirty |= _text != value; _text = value; }
        }

        #endregion

        #region private members

        private float _maxWidth = 1;
        private CCFont _font;
        private string _text;
        private string _textBuild;

        #endregion

        #region constructors

        public RenderText(string id, Material material, CCFont font) : base(id, material)
        {
            _font = font;
        }

        #endregion

        #region from RenderElement

        protected override void Rebuild()
        {
            // Breaks are written into a copy one character for one, so indexes into _text stay
            // valid for the builder.
            StringBuilder builder = new StringBuilder(_text);

            float startPositionX = _renderRect.xMin;
            float startPositionY = _renderRect.yMin;

            float width = 0;
            float height = 0;

            Vector2 cursor = new Vector2(startPositionX, startPositionY);

            int spaceLastX = 0;
            float widthAtSpaceX = 0;

            for (int c = 0; c < _text.Length; c++)
            {

                char character = builder[c];

                // Characters below space other than the newline, such as tabs, take no width.
                if (character > ' ')
                {
                    CCFont.Char chr = _font[character];
                    // Glyphs advance by their advance, with kerning against the next character
                    // when the font supports it; the last character adds its glyph width instead.
                    if (c + 1 < builder.Length)
                    {
                        if (_font.supportsKerning)
                        {
                            cursor.x += chr.AdvanceWithKerning(builder[c + 1]) * Scale;
                        }
                        else
                        {
                            cursor.x += chr.advance * Scale;
                        }
                    }
                    else
                        cursor.x += chr.width * Scale;
                    // Wraps only after a space at an index above 0. The overflow carries over: a
                    // cursor 0.3 past where the last space began puts the new line's cursor 0.3
                    // from the start.
                    if (cursor.x > _renderRect.xMin + _maxWidth && spaceLastX > 0)
                    {
                        builder[spaceLastX] = '\n';
                        cursor.x = startPositionX + (cursor.x - widthAtSpaceX);
                        cursor.y += _font.baseline * Scale;
                    }
                }
                else if (character == ' ')
                {
                    // Records the width up to the space, which becomes the line's width if it is
                    // later broken here.
                    widthAtSpaceX = cursor.x;
                    spaceLastX = c;
                    width = Mathf.Max(width, cursor.x - startPositionX);
                    cursor.x += _font.spaceAdvance * Scale;
                }
                else if (character == '\n')
                {
                    cursor.y += _font.baseline * Scale;
                    width = Mathf.Max(width, cursor.x - startPositionX);
                    cursor.x = startPositionX;
                }
            }
            width = Mathf.Max(width, cursor.x - startPositionX);
            // Adds one line to the last cursor row, so two lines give 2 * baseline * Scale.
            height = Mathf.Max(height, (cursor.y + _font.baseline * Scale - startPositionY));
            _renderRect = new Rect(startPositionX, startPositionY, width, height);
            _textBuild = builder.ToString();
        }

        public override string ToString()
        {
            return string.Format("{0}: {1} {2}", Text, Position, RenderRect);
        }

        #endregion

    }
}
