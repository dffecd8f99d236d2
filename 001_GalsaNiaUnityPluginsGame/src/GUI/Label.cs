/*
 * Renders text as a GlyphMesh drawn with this label's own copy of a font material. Each setter
 * that changes text, font, size, wrapping or spacing first updates the mesh, then calls
 * RecalculateSize to turn the mesh's font-unit size into pixel Width and Height, then calls
 * UpdateProperties. Fonts are looked up by name through Owner in RefreshFont, and a LocaKey pulls
 * its text through Owner as well. BorderedLabel adds an outline colour that is written into the
 * material. InteractableBorderdLabel makes such a label pickable and clickable.
 */
using System;
using DrateVik.TextBox;
using GalsaNia.Game.Core;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.Util;
using UnityEngine;
using GalsaNia.UnityPlugins.Game.GUI.Interaction;

namespace GalsaNia.UnityPlugins.Game.GUI
{
    public class Label : Drawable, ILocalizable
    {
        /// <summary>
        /// Owns the text layout and Unity mesh; the mesh is destroyed together with the label in
        /// DestroyResouces.
        /// </summary>
        protected GlyphMesh _glyphMesh;
        private int _lineSpacing = -1;
		
		/// <summary>
		/// Tallest glyph extent in font units, used as the line height when LineSpacing is not
		/// positive. It only ever grows, because CalculateMaxFontHeight takes the maximum against
		/// the value already stored.
		/// </summary>
		private float _maxFontHeight;

        protected Material _material;
        protected string _fontName = "";
        private string _locaKey;
        private int _maxWordWrap = -1;
        private GlyphMesh.WrapMode _wrapMode;
        private GlyphMesh.ISpecialChunkProvider _chunkProvider = null;
        private int _fontSize = 12;
        private Bounds _bounds = new Bounds();

        /// <summary>
        /// Converts font units to pixels; for example, a font size of 24 with a baseline of 16
        /// gives 1.5.
        /// </summary>
        public float Scale { get { return _fontSize / _glyphMesh.Font.baseline; } }
        public float LineHeight { get { return _glyphMesh.LineHeight; } }

        public CCFont Font
        {
            get { return _glyphMesh.Font; }
        }
		
		/// <summary>
		/// Scans both the ASCII and the non-ASCII glyph tables and keeps the largest height minus
		/// yOffset.
		/// </summary>
		private void CalculateMaxFontHeight(CCFont font)
		{
			foreach(var c in font.asciiChars)
			{
				_maxFontHeight = Math.Max(_maxFontHeight, c.height - c.yOffset);
			}
			foreach(var c in font.otherChars)
			{
				_maxFontHeight = Math.Max(_maxFontHeight, c.height - c.yOffset);
			}
		}

        public int LineSpacing
        {
            get 
            {
                return _lineSpacing;
            }
            set 
            {
                _lineSpacing = value;
                RecalculateSize();
                UpdateProperties();
            }
        }

        /// <summary>
        /// Setting the alpha changes both the main and the highlight colour, while the getter reads
        /// only the main colour.
        /// </summary>
        public override float Alpha
        {
            get { return Color.a; }
            set { HighColor = HighColor.ChangeAlpha(value); Color = Color.ChangeAlpha(value); }
        }

        public override Color Color
        {
            get { return _glyphMesh.TextColor; }
            set
            {
                _glyphMesh.TextColor = value;
                UpdateProperties();
            }
        }

        public Color HighColor
        {
            get { return _glyphMesh.HighTextColor; }
            set
            {
                _glyphMesh.HighTextColor = value;
                UpdateProperties();
            }
        }

        public string FontName
        {
            get { return _fontName; }
            set
            {
                if (_fontName != value)
                {
                    _fontName = value;
                    RefreshFont();
                }
            }
        }

        /// <summary>
        /// Does nothing until both an Owner and a mesh exist. Each call builds a new Material from
        /// the font's material and copies in the font and its spacing.
        /// </summary>
        protected void RefreshFont()
        {
            if (Owner != null && _glyphMesh != null)
            {
                GuiFont font = Owner.GetFont(_fontName);

                _material = new Material(font.Material);
                _glyphMesh.Font = font.TextFont;
                _glyphMesh.Spacing = font.TextSpacing;
                RecalculateSize();
                UpdateProperties();
            }
        }

        public Material Material
        {
            get { return _material; }
        }

        /// <summary>
        /// Assigning the same text again is ignored, so no relayout happens.
        /// </summary>
        public string Text
        {
            get { return _glyphMesh.Text; }
            set
            {
				if(_glyphMesh.Text != value ){
                	_glyphMesh.Text = value;
	                RecalculateSize();
	                UpdateProperties();	
				}
            }
        }

        public string LocaKey
        {
            get { return _locaKey; }
            set
            {
                if (_locaKey != value)
                {
                    _locaKey = value;
                    Localize();
                }
            }
        }

        /// <summary>
        /// The text is only replaced when a key is set and an owner exists. RefreshFont runs in
        /// every case, so calling this also reapplies the font.
        /// </summary>
        public void Localize()
        {
            if (!String.IsNullOrEmpty(_locaKey) && Owner != null)
            {
                Text = Owner.Localize(_locaKey);
            }
            RefreshFont();
        }

        public int WordWrapWidth
        {
            get { return _maxWordWrap; }
            set
            {
                if (_maxWordWrap != value)
                {
                    _maxWordWrap = value;
                    RecalculateSize();
                    UpdateProperties();
                }
            }
        }

        public GlyphMesh.WrapMode WordWrapMode
        {
            get { return _wrapMode; }
            set
            {
                if (_wrapMode != value)
                {
                    _wrapMode = value;
                    RecalculateSize();
                    UpdateProperties();
                }
            }
        }

        public GlyphMesh.ISpecialChunkProvider ChunkProvider
        {
            get { return _chunkProvider; }
            set
            {
                if (_chunkProvider != value)
                {
                    _chunkProvider = value;
                    _glyphMesh.SpecialChunkProvider = value;
                    RecalculateSize();
                    UpdateProperties();
                }
            }
        }

        public int FontSize
        {
            get { return _fontSize; }
            set
            {
                if (_fontSize != value)
                {
                    _fontSize = value;
                    RecalculateSize();
                    UpdateProperties();
                }
            }
        }

        public float Spacing
        {
            get { return _glyphMesh.Spacing; }
            set
            {
                _glyphMesh.Spacing = value;
                RecalculateSize();
                UpdateProperties();
            }
        }

        /// <summary>
        /// This mesh has no font yet, so RecalculateSize returns early; the size stays unset until
        /// RefreshFont supplies a font.
        /// </summary>
        public Label(string name, string text):base(name)
        {
            _glyphMesh = new GlyphMesh();
            _glyphMesh.Text = text;
            RecalculateSize();
        }

        /// <summary>
        /// The given material is copied, so later changes to it do not reach the caller's material.
        /// </summary>
        public Label(string name, string text, CCFont font, Material material)
            : base(name)
        {
            _glyphMesh = new GlyphMesh(font);
            _glyphMesh.Text = text;
            _material = new Material(material);
            RecalculateSize();
        }

        public Label(string name, CCFont font, Material material) : this(name, "Empty", font, material){}

        public Label(string name) : this(name, "Empty"){}

        /// <summary>
        /// Fills in the "default" font name only when none is set yet. Going through the FontName
        /// setter triggers RefreshFont.
        /// </summary>
        public override void Init()
        {
            base.Init();
            if(FontName == "") { FontName = "default"; }
        }

        /// <summary>
        /// The mesh is validated on every draw, but only a valid and visible label is submitted.
        /// base.Draw runs in every case.
        /// </summary>
        public override void Draw(IGuiRenderTarget target)
        {
            _glyphMesh.Validate();
            if (_glyphMesh.IsValid && Visible)
            {
                target.Draw(_glyphMesh.Mesh, _material, ScreenTopLeft, ScreenBottomRight, this._bounds, ZDepth);
            }
            base.Draw(target);
        }

        /// <summary>
        /// Skipped while the mesh has no font. Otherwise the word-wrap width, wrap mode and line
        /// height are pushed into the mesh, and the measured mesh size is scaled into pixels.
        /// </summary>
        private void RecalculateSize()
        {
            if(_glyphMesh.Font != null)
            {
                CalculateMaxFontHeight(_glyphMesh.Font);
                
                float scale = _fontSize / _glyphMesh.Font.baseline;
                // The pixel wrap width is turned into font units; for example, 200 px at scale 2
                // becomes 100. A width or scale that is not positive passes -1 to the mesh.
                if (scale > 0 && _maxWordWrap > 0)
                {
                    _glyphMesh.WordWrapWidth = _maxWordWrap / scale;
                }
                else
                {
                    _glyphMesh.WordWrapWidth = -1;
                }
                _glyphMesh.WordWrap = _wrapMode;

                // A positive LineSpacing is in pixels and is converted to font units, e.g. 18 at
                // scale 1.5 gives 12; otherwise the tallest glyph height is used.
                if(_lineSpacing > 0)
                {
                    _glyphMesh.LineHeight = (float)_lineSpacing * _glyphMesh.Font.baseline / (float)_fontSize;
                }
                else
                {
                    _glyphMesh.LineHeight = _maxFontHeight;
                }

                // The bounds use the mesh's unscaled size in font units, centred on the mesh
                // bounds.
                _bounds = new Bounds(_glyphMesh.Mesh.bounds.center, new Vector3(_glyphMesh.Width, _glyphMesh.Height));

                // Pixel sizes are rounded up; for example, a mesh width of 33.2 at scale 1.5 gives
                // 49.8, which becomes 50.
                Height = (int)Math.Ceiling(scale * _glyphMesh.Height);
                Width = (int)Math.Ceiling(scale * _glyphMesh.Width);
            }
        }

        /// <summary>
        /// Replaces the mesh with a fresh one that uses the same font. Only the text and both
        /// colours are copied over; wrap width, wrap mode and line height are set again by
        /// RecalculateSize.
        /// </summary>
        internal void Rebuild()
        {
            string text = _glyphMesh.Text;
            Color color = _glyphMesh.TextColor;
            Color color2 = _glyphMesh.HighTextColor;

            _glyphMesh = new GlyphMesh(Font);
            _glyphMesh.Text = text;
            _glyphMesh.TextColor = color;
            _glyphMesh.HighTextColor = color2;

            RecalculateSize();
        }

        /// <summary>
        /// Destroys the Unity mesh and the material copy immediately and nulls both. Any property
        /// that touches _glyphMesh after this point throws.
        /// </summary>
        protected override void DestroyResouces(ResourceManager resources)
        {
            if (_glyphMesh != null && _glyphMesh.Mesh)
            {
                MonoBehaviour.DestroyImmediate(_glyphMesh.Mesh);
            }
            _glyphMesh = null;

            if (_material != null)
            {
                MonoBehaviour.DestroyImmediate(_material);
            }
            _material = null;
        }
    }

    /// <summary>
    /// Adds an outline colour that is written into the label's material as "_OutlineColor".
    /// </summary>
    class BorderedLabel : Label
    {
        private Color _borderColor = Color.black;

        public BorderedLabel(string name) : base(name) { }

        public BorderedLabel(string name, CCFont font, Material material)
            : base(name, font, material) { }

        public override Color Color
        {
            get
            {
                return base.Color;
            }
            set
            {
                // The border takes the alpha of the new text colour before the text colour itself
                // is set, so fading the label fades its outline too.
                BorderColor = BorderColor.ChangeAlpha(value.a);
                base.Color = value;
            }
        }

        public Color BorderColor
        {
            get
            {
                return _borderColor;
            }
            set
            {
                // The colour is always stored, but it only reaches the material when one exists.
                _borderColor = value;
                if (_material != null)
                {
                    _material.SetColor("_OutlineColor", value);
                }
            }
        }
    }

    /// <summary>
    /// Always reports that it is pickable and clickable, and ignores pick and select notifications.
    /// </summary>
    class InteractableBorderdLabel : BorderedLabel, IInteractable
    {
        public InteractableBorderdLabel(string name) : base(name) { }

        private string _toolTip;
        public string ToolTip
        {
            get
            {
                return _toolTip;
            }
            set
            {
                _toolTip = value;
            }
        }

        public void OnPick(bool picked)
        {

        }

        public void OnSelect(bool selected)
        {

        }

        public bool IsPickable()
        {
            return true;
        }

        public bool IsClickable()
        {
            return true;
        }
    }
}
