/*
 * Base for renderers that turn the top-level nodes of a SimpleHtmlDocument into RenderText and
 * RenderImage elements and flow them in rows inside RenderRect, whose default spans 0 to 1.
 * SetHtml rebuilds the elements. SetHtml, SetSize and a changed RenderRect set dirty flags for
 * subclasses to check in Render, and LayoutRenderElements clears the layout flag. Materials and
 * fonts are looked up by the keys p, h and img, and margins are stored per element type.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using DrateVik.TextBox;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.GUI.Html
{
    internal abstract class AbstractSimpleHtmlRenderer
    {

        #region public members

        public bool LocalizeText { get { return _localizeText; } set { _localizeText = value; } }

        public Vector2 MarginText { get { return GetMargin(typeof(RenderText)); } set { SetMargin(typeof(RenderText), value); } }
        public Vector2 MarginImage { get { return GetMargin(typeof(RenderImage)); } set { SetMargin(typeof(RenderImage), value); } }

        public Rect RenderRect
        {
            get { return _renderRect; }
            // Marks the layout dirty only when the rectangle actually changes.
            set { _dirtyLayout |= _renderRect != value; _renderRect = value; }
        }

        public void SetHtml(SimpleHtmlDocument html)
        {
            // Compares references, so passing the same document again keeps the existing elements.
            if (_html != html)
            {
                _html = html;
                CreateRenderElements();
                _dirtyLayout = true;
                _dirtyRendering = true;
            }
        }

        public void SetSize(int width, int height)
        {
            _width = width;
            _height = height;
            _dirtyLayout = true;
            _dirtyRendering = true;
        }

        public IEnumerable<RenderElement> Elements { get { return _elements; } }

        public abstract void Render();

        #endregion

        #region protected members

        /// <summary>
        /// A size attribute is multiplied by FONT_SIZE_FACTOR and then by FONT_SCALE_FACTOR; for
        /// example, size="20" gives 2 * 0.055 = 0.11, and without the attribute the scale is 0.055.
        /// FONT_SIZE_FACTOR also serves as the smallest usable text width in the layout.
        /// </summary>
        private const float FONT_SIZE_FACTOR = 1 / 10f;
        private const float FONT_SCALE_FACTOR = 0.055f;

        protected SimpleHtmlDocument _html;
        protected bool _localizeText = true;
        protected int _width = 1024;
        protected int _height = 1024;
        protected List<RenderElement> _elements = new List<RenderElement>();
        /// <summary>
        /// Holds only the elements that have an id attribute.
        /// </summary>
        protected List<RenderElement> _hoverElements = new List<RenderElement>();

        protected ResourceManager _resources;
        protected Dictionary<string, Material> _materials;
        protected Dictionary<string, CCFont> _fonts;
        protected string _name;

        protected bool _dirtyLayout;
        protected bool _dirtyRendering;

        #endregion

        #region constructors

        public AbstractSimpleHtmlRenderer(string name, ResourceManager resources, Dictionary<string, CCFont> fonts, Dictionary<string, Material> materials, int width, int height)
        {
            _resources = resources;
            _name = name;
            _materials = materials;
            _fonts = fonts;
            _width = width;
            _height = height;
        }

        #endregion

        #region private members

        /// <summary>
        /// Keyed by the element's exact runtime type, so a subclass of RenderText does not share
        /// the RenderText margin; types without an entry get zero.
        /// </summary>
        private Dictionary<Type, Vector2> _margins = new Dictionary<Type, Vector2>();
        protected Rect _renderRect = new Rect(0, 0, 1f, 1f);

        #endregion

        #region methods

        protected Vector2 GetMargin(Type type)
        {
            if (_margins.ContainsKey(type)) return _margins[type];
            return Vector2.zero;
        }

        private void SetMargin(Type type, Vector2 margin)
        {
            if (!_margins.ContainsKey(type)) _margins.Add(type, Vector2.zero);
            _margins[type] = margin;
        }

        #endregion

        #region abstract methods

        protected abstract Texture GetImageResource(string id);

        #endregion

        #region create/layout render elements

        private void CreateRenderElements()
        {
            // Clearing first unloads the textures of the previous elements.
            Clear();
            RenderElement renderElement;
            // Only direct children are converted, in document order. Other node types are skipped,
            // and a failed image lookup gives null, which is not added. The dictionaries must hold
            // the keys used here, or the indexer throws KeyNotFoundException.
            foreach (HtmlNode node in _html.Children)
            {
                renderElement = null;
                if (node is Paragaph)
                {
                    renderElement = CreateRenderTextElement(node, _materials["p"], _fonts["p"]);
                }
                else if (node is Headline)
                {
                    renderElement = CreateRenderTextElement(node, _materials["h"], _fonts["h"]);
                }
                else if (node is Image)
                {
                    renderElement = CreateRenderImageElement(node, _materials["img"]);
                }
                if (renderElement != null)
                {
                    _elements.Add(renderElement);
                    if (renderElement.Id != null) _hoverElements.Add(renderElement);
                }
            }
        }

        private RenderElement CreateRenderTextElement(HtmlNode node, Material material, CCFont font)
        {
            RenderText renderText = new RenderText(node.Id, material, font);
            if (_localizeText)
            {
                // The node text is used as a localization key and looked up through the running
                // application's resource manager, not _resources; a literal backslash-n in the
                // result becomes a line break.
                renderText.Text = AbstractGameApplication.Instance.ResourceManager.GetLocalizedString(node.Value).Replace("\\n", "\n");
            }
            else
            {
                renderText.Text = node.Value;
            }
            float size = 1;
            if (node.Attributes != null)
            {
                if (node.Attributes.ContainsKey("size"))
                {
                    int s = 1;

                    if (int.TryParse(node.Attributes["size"], out s))
                        size = FONT_SIZE_FACTOR * s;
                    else
                        Debug.LogWarning("couldn't parse size" + node);
                }
                // Width is a fraction of the render rect width at creation time, parsed with the
                // invariant culture; for example, width="0.5" on a rect 0.8 wide gives MaxWidth
                // 0.4.
                if (node.Attributes.ContainsKey("width"))
                {
                    float s;

                    if (float.TryParse(node.Attributes["width"], NumberStyles.Float, CultureInfo.InvariantCulture, out s))
                        renderText.MaxWidth = _renderRect.width * s;
                    else
                        Debug.LogWarning("couldn't parse width" + node);
                }
            }
            renderText.Scale = FONT_SCALE_FACTOR * size;
            return renderText;
        }

        private RenderElement CreateRenderImageElement(HtmlNode node, Material material)
        {
            // Throws if the node has no attributes or no src.
            Texture image = GetImageResource(node.Attributes["src"]);

            if (image != null)
            {
                // The renderer size in pixels, which RenderImage uses to turn the image's pixel
                // size into a fraction.
                Vector2 canvas = new Vector2(_width, _height);

                return new RenderImage(node.Id, material, image, canvas);
            }
            Debug.LogWarning(string.Format("missing image resource for {0}", node));
            return null;
        }

        protected virtual void LayoutRenderElements()
        {
            // Places elements in rows from the top-left of RenderRect. lastRowStart is the top of
            // the current row and currentHeight its tallest element including margin.
            // firstLineWidth is the width of an element that opened a row, so later ones can stack
            // beside it. firstLineHeight is the height already stacked there.
            Vector2 pos = new Vector2(_renderRect.xMin, _renderRect.yMin);
            float lastRowStart = pos.y;

            float currentHeight = 0;
            float firstLineWidth = 0;
            float firstLineHeight = 0;
            bool rightaligned = false;

            foreach (RenderElement renderElement in _elements)
            {
                Vector2 margin = GetMargin(renderElement.GetType());
                float width = 0;
                float height = 0;
                // Bottom of the current row; an element whose bottom would pass it cannot stack
                // beside the row's first element.
                float maxHeight = lastRowStart + currentHeight;
                if (renderElement is RenderText)
                {
                    RenderText renderText = renderElement as RenderText;
                    // A text wider than the rect is narrowed to the space left beside the row's
                    // first element, or else to the full width. Reading RenderRect then rebuilds
                    // it at that width. If the width is below FONT_SIZE_FACTOR or the text would
                    // overflow the row, it falls back to the full width.
                    if (renderText.MaxWidth > _renderRect.width)
                    {
                        if (firstLineWidth > 0 && firstLineWidth < _renderRect.width)
                        {
                            renderText.MaxWidth = _renderRect.width - firstLineWidth - margin.x;
                        }
                        else
                        {
                            renderText.MaxWidth = _renderRect.width;
                        }
                        height = pos.y + firstLineHeight + renderElement.RenderRect.height + margin.y;
                        if (renderText.MaxWidth < FONT_SIZE_FACTOR || (currentHeight > 0 && height > maxHeight))
                        {
                            renderText.MaxWidth = _renderRect.width;
                        }

                    }
                    else
                    {
                        // A text that already fits is flagged, so the next stacked placement
                        // aligns it to the right edge.
                        rightaligned = true;
                    }
                    width = renderText.MaxWidth;
                }
                else
                {
                    width = renderElement.RenderRect.width + margin.x;
                }
                height = pos.y + firstLineHeight + renderElement.RenderRect.height + margin.y;
                // Starts a new row when the element would reach the right edge or make a non-empty
                // row taller; for example, an element 0.5 wide placed 0.6 from the left of a rect
                // 1 wide reaches 1.1 and wraps.
                if (pos.x - _renderRect.xMin + width >= _renderRect.width || currentHeight > 0 && height > maxHeight)
                {
                    pos.x = _renderRect.xMin;
                    pos.y = lastRowStart + currentHeight;
                    firstLineHeight = Mathf.Max(firstLineHeight, (renderElement.RenderRect.height + margin.y));
                    currentHeight = (renderElement.RenderRect.height + margin.y);
                    firstLineWidth = 0;
                    lastRowStart = pos.y;
                }
                else if (height < maxHeight)
                {
                    if (!rightaligned)
                    {
                        pos.x = _renderRect.xMin + firstLineWidth;
                    }
                    else
                    {
                        pos.x = _renderRect.xMax - renderElement.RenderRect.width;
                        rightaligned = false;
                    }
                    pos.y = pos.y + firstLineHeight;
                    firstLineHeight = renderElement.RenderRect.height + margin.y;
                }
                else
                {
                    // Otherwise the element begins a row at the left edge, and its width is
                    // recorded so the following elements can sit to its right.
                    pos.x = _renderRect.xMin;
                    pos.y = lastRowStart + currentHeight;
                    lastRowStart = pos.y;
                    firstLineWidth = width;
                }
                currentHeight = Mathf.Max(currentHeight, (renderElement.RenderRect.height + margin.y));
                // Setting Position marks a moved element dirty, so its next RenderRect read is
                // rebuilt at the new place.
                renderElement.Position = pos;
            }
            _dirtyLayout = false;
        }

        public virtual void Clear()
        {
            _hoverElements.Clear();

            foreach (RenderElement renderElement in _elements)
            {
                if (renderElement is RenderImage)
                {
                    Resources.UnloadAsset(((RenderImage)renderElement).Texture);
                }
            }

            _elements.Clear();
        }

        #endregion

    }
}
