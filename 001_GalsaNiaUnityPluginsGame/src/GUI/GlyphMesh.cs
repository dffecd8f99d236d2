namespace GalsaNia.UnityPlugins.Game.GUI
{
    using DrateVik.TextBox;

    using System;
    using System.Collections.Generic;
    using System.Linq;

    using UnityEngine;

    /// <summary>
    /// Glyph mesh. Text drawing underneath. Splits the text into text chunks and
    /// special chunks. Text chunks are drawn as glyphs into the mesh, special chunks
    /// are handed to an ISpecialChunkProvider, which can place special textures at
    /// the given position (just like inline images). A special chunk starts with the
    /// '$' sign and ends with a whitespace, i.e. "$red ". Without a special chunk
    /// provider, no special chunks are created.
    /// </summary>
    public class GlyphMesh
    {
        /// <summary>
        /// The word wrap mode.
        /// </summary>
        public enum WrapMode
        {
            Classic,    // Classic wrap mode breaks *after* the initial line length was reached.
            Block       // Block wrap mode balances text, so it is wrapped *before* the initial line length was reached.
        }

        /// <summary>
        /// Code 36 is '$'. It starts a special chunk only when a provider is set and a non-space
        /// follows.
        /// </summary>
        private const char ESCAPE_CHARACTER = (char)36;    // The '$' sign

        #region ISpecialTextureProvider stuff

        /// <summary>
        /// A special chunk.
        /// </summary>
        public class SpecialChunk : IChunk
        {
            public string Id;

            public float Width { get; set; }

            public bool Wrap { get; set; }
        }

        /// <summary>
        /// The special chunk provider interface. Need to be implemented
        /// so GlyphMesh class knows what to do about special chunks
        /// which are executed within chunk splitting.
        /// </summary>
        public interface ISpecialChunkProvider
        {
            /// <summary>
            /// First creation process. This is a required process for
            /// determining the width of the special chunk, which might
            /// depend on the id.
            /// </summary>
            /// <returns>The special chunk.</returns>
            /// <param name="id">Id string.</param>
            SpecialChunk GetSpecialChunk(string id);

            /// <summary>
            /// Second creations process. Create the special chunk at the
            /// given position.
            /// </summary>
            /// <returns>The width taken by the special chunk.</returns>
            /// <param name="pos">Position.</param>
            /// <param name="chunk">Chunk.</param>
            float CreateSpecialChunk(Vector2 pos, SpecialChunk chunk);

            /// <summary>
            /// Frees up all allocated resources from all creates chunks.
            /// </summary>
            void ClearChunks();
        }

        /// <summary>
        /// Gets of sets the special texture provider which is needed for
        /// setting special chunks.
        /// </summary>
        /// <value>The special chunk provider.</value>
        public ISpecialChunkProvider SpecialChunkProvider
        {
            get { return _specialChunkProvider; }
            set
            {
                // Changing the provider marks the mesh dirty, because special chunks are split
                // only when a provider exists.
                if (_specialChunkProvider != value) FlagDirty();
                _specialChunkProvider = value;
            }
        }

        #endregion

        private ISpecialChunkProvider _specialChunkProvider = null; // If null no special chunks are displayed.

        /// <summary>
        /// Chunk interface which can either be plain text or a specially
        /// generated chunk which will be forwarded to the special chunk
        /// provider.
        /// </summary>
        private interface IChunk
        {
            float Width { get; set; }
            bool Wrap { get; set; }
        }

        private CCFont _font;
        private bool _dirty;
        private string _text;
        private float _spacing;
        private float _wordWrapWidth;
        private WrapMode _wordWrapMode;
        private float _lineHeight = 1f;
        private Color _highColor = new Color(1, 1, 1);
        private Color _lowColor = new Color(1, 1, 1);
        private Mesh _mesh;
        private float _width;
        private float _height;

        /// <summary>
        /// A text chunk.
        /// </summary>
        private class TextChunk : IChunk
        {
            public string Text;

            public float Width { get; set; }

            public bool Wrap { get; set; }
        }

        /// <summary>
        /// Initializes a new instance of a <see cref="GlyphMesh"/> class.
        /// </summary>
        public GlyphMesh()
        {
            _mesh = new Mesh();
            _dirty = true;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GlyphMesh"/> class with the specified font.
        /// </summary>
        /// <param name="font">Font.</param>
        public GlyphMesh(CCFont font)
            : this()
        {
            _font = font;
            _dirty = true;
        }

        /// <summary>
        /// Gets or sets the font for this glyph mesh.
        /// </summary>
        /// <value>The font.</value>
        public CCFont Font
        {
            get
            {
                return _font;
            }

            set
            {
                if (_font != value) FlagDirty();
                _font = value;
            }
        }

        /// <summary>
        /// Sets the dirty flag that the glyph mesh needs to be updated.
        /// </summary>
        private void FlagDirty()
        {
            _dirty = true;
        }

        /// <summary>
        /// Clears the dirty flag.
        /// </summary>
        private void ClearDirty()
        {
            _dirty = false;
        }

        /// <summary>
        /// Gets or sets the text to display as glyphs.
        /// </summary>
        /// <value>The text.</value>
        public string Text
        {
            get
            {
                return _text;
            }
            set
            {
                if (_text != value) FlagDirty();
                _text = value;
            }
        }

        /// <summary>
        /// Gets or sets the line height between lines.
        /// </summary>
        /// <value>The line height.</value>
        public float LineHeight
        {
            get
            {
                return _lineHeight;
            }
            set
            {
                if (_lineHeight != value) FlagDirty();
                _lineHeight = value;
            }
        }

        /// <summary>
        /// Gets or sets the spacing between the glyphs. Has in general less effect
        /// than LineHeight as only the width will be changed.
        /// </summary>
        /// <value>The spacing.</value>
        public float Spacing
        {
            get
            {
                return _spacing;
            }
            set
            {
                if (_spacing != value) FlagDirty();
                _spacing = value;
            }
        }

        /// <summary>
        /// Gets or sets the width of the word wrap. &lt;= 0 if word wrap is disabled.
        /// </summary>
        /// <value>The width of the word wrap.</value>
        public float WordWrapWidth
        {
            get
            {
                return _wordWrapWidth;
            }
            set
            {
                if (_wordWrapWidth != value) FlagDirty();
                _wordWrapWidth = value;
            }
        }

        /// <summary>
        /// Gets or sets the word wrap mode.
        /// </summary>
        /// <value>The word wrap.</value>
        public WrapMode WordWrap
        {
            get
            {
                return _wordWrapMode;
            }
            set
            {
                // Does not flag dirty, so a mode change shows only after another property rebuilds
                // the mesh.
                _wordWrapMode = value;
            }
        }

        /// <summary>
        /// Gets or sets the color of the lower layer of the text.
        /// </summary>
        /// <value>The color of the text.</value>
        public Color TextColor
        {
            get
            {
                return _lowColor;
            }
            set
            {
                if (_lowColor != value) FlagDirty();
                _lowColor = value;
            }
        }

        /// <summary>
        /// Gets or sets the color of the text on top.
        /// </summary>
        /// <value>The color of the high text.</value>
        public Color HighTextColor
        {
            get
            {
                return _highColor;
            }
            set
            {
                if (_highColor != value) FlagDirty();
                _highColor = value;
            }
        }

        /// <summary>
        /// Gets a reference to the generated mesh triangles.
        /// </summary>
        /// <value>The mesh.</value>
        public Mesh Mesh
        {
            get
            {
                // Rebuilds lazily on access. Reading Width or Height before this returns stale
                // values.
                Validate();
                return _mesh;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the requested glyph mesh is valid.
        /// </summary>
        /// <value><c>true</c> if this instance is valid; otherwise, <c>false</c>.</value>
        public bool IsValid
        {
            get
            {
                return _mesh != null && _mesh.vertexCount > 0;
            }
        }

        /// <summary>
        /// Validates the glyph mesh, if it has been flagged as dirty.
        /// </summary>
        public void Validate()
        {
            if (!_dirty) return;
            Rebuild();
            ClearDirty();
        }

        /// <summary>
        /// Gets the required space for the particular glyph (width + spacing).
        /// </summary>
        /// <returns>The required glyph space.</returns>
        /// <param name="i">The index.</param>
        private float GetRequiredGlyphSpace(int i)
        {
            float requiredGlyphSpace = 0;

            // Check access
            if (i > _text.Length) return requiredGlyphSpace;

            char c = _text[i];
            // The last character gets neither kerning against a next character nor trailing
            // spacing.
            bool finalAction = (i == _text.Length - 1);

            // Control characters other than space take no advance but still receive _spacing.
            if (c > ' ')
            {
                if (_font.HasChar(c))
                {
                    CCFont.Char chChar = _font[c];

                    if (_font.supportsKerning && !finalAction)
                    {
                        requiredGlyphSpace += chChar.AdvanceWithKerning(_text[i + 1]);
                    }
                    else
                    {
                        requiredGlyphSpace += chChar.advance;
                    }
                }
            }
            else if (c == ' ')
            {
                requiredGlyphSpace += _font.spaceAdvance;
            }

            if (!finalAction)
            {
                requiredGlyphSpace += _spacing;
            }

            return requiredGlyphSpace;
        }

        /// <summary>
        /// Rebuild the glyph mesh.
        /// </summary>
        private void Rebuild()
        {
            _mesh.Clear();

            // Provider sprites from the previous build are destroyed first, so rebuilding never
            // stacks duplicate icons.
            if (_specialChunkProvider != null) _specialChunkProvider.ClearChunks();

            // If no font exists we cannot redraw anything.
            if (_font == null || _text == null) return;

            // Write as a triangle list
            int requiredGlyphs = CountRequiredGlyphs(_text);
            List<Color> colors = new List<Color>(4 * requiredGlyphs);
            List<Vector3> vertices = new List<Vector3>(4 * requiredGlyphs);
            List<Vector2> uv = new List<Vector2>(4 * requiredGlyphs);
            List<int> triangles = new List<int>(6 * requiredGlyphs);

            // Point at which to start drawing.
            Vector3 pos = new Vector3(0, 0, 0);
            // Glyph spaces are read from _text, so the index starts past the trimmed leading
            // whitespace.
            int charIndex = _text.Length - _text.TrimStart().Length;
            // The height starts at one line and grows by LineHeight per wrap.
            _height = LineHeight;
            _width = 0;

            // Do layout and draw all text chunks
            foreach (IChunk chunk in Layout(Split(_text.Trim()), _wordWrapWidth))
            {
                if (chunk.Wrap)
                {
                    pos.x = 0;
                    pos.y -= _lineHeight;
                    _height += LineHeight;
                }

                if (chunk is TextChunk)
                {
                    string text = (chunk as TextChunk).Text;

                    // print all chars of this chunk
                    for (int i = 0; i < text.Length; i++)
                    {
                        char c = text[i];

                        // Get required space and increase charIndex
                        float requiredGlyphSpace = GetRequiredGlyphSpace(charIndex++);

                        if (_font.HasChar(c))
                        {
                            // Move pos to top-left corner of where chracter should be placed.
                            PushGlyph(_font[c], pos, vertices, uv, triangles, colors);
                        }

                        pos.x += requiredGlyphSpace;
                    }
                }

                else if (chunk is SpecialChunk && _specialChunkProvider != null)
                {
                    SpecialChunk special = chunk as SpecialChunk;

                    // Shifted left by one space advance and y negated, because the provider works
                    // in y-down GUI space while the mesh grows downward.
                    pos.x += _specialChunkProvider.CreateSpecialChunk(new Vector2(pos.x - _font.spaceAdvance,-pos.y), special);

                    // To ignore the special chunk
                    if (special.Id != null)
                    {
                        // Skips the id plus the '$' and the trailing space so later kerning
                        // indices realign.
                        charIndex += special.Id.Length + 2;
                    }
                }

                // Record maximum extends.
                _width = Math.Max(_width, pos.x);
            }

            _mesh.vertices = vertices.ToArray();
            _mesh.colors = colors.ToArray();
            _mesh.uv = uv.ToArray();
            _mesh.triangles = triangles.ToArray();
            _mesh.RecalculateBounds();
        }

        /// <summary>
        /// The actual width of the glyph mesh.
        /// </summary>
        public float Width
        {
            get { return _width; }
        }

        /// <summary>
        /// The actual height of the glyph mesh.
        /// </summary>
        public float Height
        {
            get { return _height; }
        }

        private IEnumerable<IChunk> LayoutBlock(List<IChunk> chunks, float wrapWidth, int depth = 0)
        {
            // wrapWidth is narrowed line by line below, while locWrapWidth keeps the hard limit.
            float locWrapWidth = wrapWidth; // Keep the original wrap width, wrapWidth is adjusted below

            // Count all chunks in input collection
            float totalWidth = 0;
            foreach (IChunk chunk in chunks)
            {
                totalWidth += chunk.Width;
            }

            // Counts lines from the simple layout. That pass mutates the Wrap flags, which the
            // loop below overwrites.
            int lines = LayoutSimple(chunks, wrapWidth).Where(chunk => chunk.Wrap).Count() + 1;    // Always at least one line

            // Return only 1 line of text
            if (lines == 1 || (wrapWidth <= 0))
                return LayoutSimple(chunks, wrapWidth);

            // Each retry allows lines 5% longer than the average. For example, at depth 2 the
            // lines may be 1.1 times the average width.
            float widthPerLine = 1 + depth * 0.05f; // The smaller widthPerLine is, the shorter the textdrawbox will be 
            float averageWidth = widthPerLine * (totalWidth / lines);

            float currentWidth = 0;
            int newLinebreaks = 0;

            for (int i = 0; i < chunks.Count; i++)
            {
                IChunk chunk = chunks[i];
                bool wrap = currentWidth + chunk.Width > locWrapWidth;

                // Should we wrap to the left, current, or the right.
                float leftDistance = Math.Abs(currentWidth - wrapWidth);
                float currentDistance = Math.Abs(currentWidth + chunk.Width - wrapWidth);

                float leftDistanceToAverageWidth = Math.Abs(currentWidth - averageWidth);
                float currentDistanceToAverageWidth = Math.Abs(currentWidth + chunk.Width - averageWidth);

                // Breaks before the chunk on a hard overflow, or when stopping here lands closer
                // to the previous line's width or to the balanced average. The first chunk never
                // wraps.
                if (i > 0 && (wrap || (leftDistance < currentDistance || leftDistanceToAverageWidth < currentDistanceToAverageWidth)))
                {
                    wrapWidth = currentWidth; // New wrap border (variable)

                    currentWidth = 0;   // Mark for next line

                    chunk.Wrap = true;

                    newLinebreaks++;
                    totalWidth = 0;

                    for (int v = i; v < chunks.Count; v++)
                    {
                        totalWidth += chunks[v].Width;
                    }

                    // Re-averages the remaining width over the remaining lines. It divides by zero
                    // once the breaks equal the line count, which gives infinity.
                    averageWidth = widthPerLine * totalWidth / (lines - newLinebreaks);
                }
                else
                {
                    chunk.Wrap = false;
                }

                currentWidth += chunk.Width;
            }

            // We managed to cope with the wrapping
            if (newLinebreaks < (lines)) return chunks;

            // Gives up after 11 retries and returns the plain classic wrap.
            if (depth > 10) // Magical number: recursion depth for special case: 2 Lines of around 50 Characters
            {
                // Fallback
                return LayoutSimple(chunks, locWrapWidth);
            }
            else // Recursion with adjusted width per line (longer lines)
            {
                return LayoutBlock(chunks, locWrapWidth, depth + 1);
            }
        }

        /// <summary>
        /// Layout enumerator - just a wrapper.
        /// </summary>
        /// <returns>The chunks.</returns>
        /// <param name="chunks">Chunks as input.</param>
        /// <param name="wrapWidth">The wrap width for wrap mode.</param>
        private IEnumerable<IChunk> Layout(IEnumerable<IChunk> chunks, float wrapWidth)
        {
            switch (_wordWrapMode)
            {
                case WrapMode.Block:
                    return LayoutBlock(chunks.ToList<IChunk>(), wrapWidth);
                default:
                    return LayoutSimple(chunks, wrapWidth);
            }
        }

        /// <summary>
        /// Layout the mesh so the chunks to add contain information about wrapping
        /// I.e. every chunk has a "Width" and a "Wrap" member, which commits the
        /// information.
        /// </summary>
        /// <returns>The enumeration.</returns>
        /// <param name="chunks">The collection of chunks.</param>
        /// <param name="wrapWidth">The wrap with in pixels.</param>
        private IEnumerable<IChunk> LayoutSimple(IEnumerable<IChunk> chunks, float wrapWidth)
        {
            float currentWidth = 0;

            // Ignores the chunks argument and re-splits _text, so the Wrap flags set by the block
            // layout are lost whenever this runs.
            foreach (IChunk chunk in Split(_text.Trim()))
            {
                // Avoid spaces at the end of the line
                if (wrapWidth > 0 && currentWidth + chunk.Width > wrapWidth)
                {
                    currentWidth = 0;
                    chunk.Wrap = true;
                }
                else
                {
                    chunk.Wrap = false;
                }

                currentWidth += chunk.Width;

                yield return chunk;
            }
        }

        /// <summary>
        /// Split text source into enumerator of corresponding chunks. The chunk
        /// is a data container class defining the type of the chunk as well as
        /// the chunk size (width).
        /// </summary>
        /// <returns>The enumerator.</returns>
        /// <param name="text">Text.</param>
        private IEnumerable<IChunk> Split(string text)
        {
            IChunk chunk = null;

            // Empty string case, ignore.
            if (text.Length == 0) yield break;

            // Collector input for special chunk
            string chunkId = "";
            // Glyph spaces are read from _text, which still holds the trimmed leading whitespace.
            int lead = _text.Length - _text.TrimStart().Length;

            for (int i = 0; i < text.Length; i++)
            {
                // Reads the text passed in, which may be trimmed and shorter than _text.
                char c = text[i];

                if (chunk is SpecialChunk)
                {
                    chunkId += c;
                }

                if (chunk == null)
                {
                    // '$' opens a special chunk only when the next character is visible, so "$ "
                    // stays plain text.
                    if (_specialChunkProvider != null && c == GlyphMesh.ESCAPE_CHARACTER && i + 1 < text.Length && text[i + 1] > ' ')
                    {
                        chunk = new SpecialChunk();
                    }
                    else
                    {
                        chunk = new TextChunk();
                    }
                }
                if (chunk is TextChunk)
                {
                    float requiredGlyphSpace = GetRequiredGlyphSpace(i + lead);
                    (chunk as TextChunk).Text += c;
                    chunk.Width += requiredGlyphSpace;
                }

                if (c == '\n' || c == ' ')
                {
                    // End special chunk (must be written with appended space)
                    if (chunk is SpecialChunk && _specialChunkProvider != null)
                    {
                        // The provider replaces the collected chunk and sets its width. Without a
                        // provider, no special chunk is ever created.
                        chunk = _specialChunkProvider.GetSpecialChunk(chunkId.Trim());
                        chunkId = "";
                    }

                    yield return chunk;

                    // Null the chunk (unset) so a new chunk can be created during next cycle
                    chunk = null;
                }
            }

            // Ensure special chunk was closed properly
            if (chunk is SpecialChunk && _specialChunkProvider != null)
            {
                chunk = _specialChunkProvider.GetSpecialChunk(chunkId.Trim());
                chunkId = "";
            }

            // Yields the final unterminated chunk, if any remains after a trailing space or
            // newline.
            if (chunk != null) yield return chunk;
        }

        /// <summary>
        /// Counts the required glyphs. This is useful to allocate the right size of
        /// mesh triangles to save performance.
        /// </summary>
        /// <returns>The required glyphs.</returns>
        /// <param name="text">The text.</param>
        private int CountRequiredGlyphs(string text)
        {
            int count = 0;
            for (int i = 0; i < _text.Length; i++)
            {
                char c = _text[i];
                if (c > ' ')
                {
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// Adds a glyph to the mesh.
        /// </summary>
        /// <param name="c">Character Font Description.</param>
        /// <param name="pos">pos.</param>
        /// <param name="vertices">Target vertices.</param>
        /// <param name="uv">Target uv.</param>
        /// <param name="triangles">Target triangles.</param>
        /// <param name="colors">Target colors.</param>
        private void PushGlyph(CCFont.Char c, Vector3 pos, List<Vector3> vertices, List<Vector2> uv, List<int> triangles, List<Color> colors)
        {
            // For each character we have 4 vertices. For each vertex we need a UV.
            Vector2 tUV;

            // Top-Left
            tUV.x = c.uMin;
            tUV.y = c.vMax;
            uv.Add(tUV);

            // Top-Right
            tUV.x = c.uMax;
            uv.Add(tUV);

            // Bottom-Righy
            tUV.y = c.vMin;
            uv.Add(tUV);

            // Bottom-Left
            tUV.x = c.uMin;
            uv.Add(tUV);

            // Indices are relative to the vertices pushed so far, so quads from earlier glyphs are
            // not disturbed.
            int baseIndex = vertices.Count;

            // Push pos to where the top-left corner of the glyph should be placed.
            pos.x += c.xOffset;
            pos.y += c.yOffset;

            // Top-Left
            vertices.Add(pos);

            // Top-right
            pos.x += c.width;
            vertices.Add(pos);

            // Bottom-right
            pos.y -= c.height;
            vertices.Add(pos);

            // Bottom-left
            pos.x -= c.width;
            vertices.Add(pos);

            // Top vertices take the high color and bottom vertices the low color, which gives a
            // vertical gradient per glyph.
            colors.Add(_highColor);
            colors.Add(_highColor);
            colors.Add(_lowColor);
            colors.Add(_lowColor);

            // Create the two triangles that make the quad.
            triangles.Add(baseIndex);
            triangles.Add(baseIndex + 1);
            triangles.Add(baseIndex + 2);
            triangles.Add(baseIndex);
            triangles.Add(baseIndex + 2);
            triangles.Add(baseIndex + 3);
        }
    }
}
