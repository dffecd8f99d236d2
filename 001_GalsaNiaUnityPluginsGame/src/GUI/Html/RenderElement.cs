/*
 * Base for laid-out items whose rectangle is computed lazily: changing Scale or Position marks the
 * element dirty, and the next RenderRect read runs the subclass's Rebuild and clears the flag.
 */
using DrateVik.TextBox;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.GUI.Html
{
    internal abstract class RenderElement
    {

        #region public members

        protected bool _dirty = false;

        public float Scale { get { return _scale; } set { _dirty |= _scale != value; _scale = value; } }
        public string Id { get { return _id; } }
        public Material Material { get { return _material; } }
        public Rect RenderRect { get { if (_dirty) _Rebuild(); return _renderRect; } }
        public Vector2 Position
        {
            get { return new Vector2(_renderRect.xMin, _renderRect.yMin); }
            // Assigning xMin and yMin on a Unity Rect keeps xMax and yMax and so changes the size;
            // marking the element dirty lets the next read rebuild width and height.
            set { _dirty |= (_renderRect.xMin != value.x) || (_renderRect.yMin != value.y); _renderRect.xMin = value.x; _renderRect.yMin = value.y; }
        }


        #endregion

        #region private members

        private string _id;
        private Material _material;
        private float _scale = 1;
        protected Rect _renderRect;

        #endregion

        #region constructors

        protected RenderElement(string id, Material material)
        {
            _id = id;
            _material = material;
            // Renames the given material object, so elements sharing one material leave it named
            // after the last one created.
            _material.name = string.Format("RenderElement({0})", id);
            _dirty = true;
        }

        #endregion

        #region methods


        protected void _Rebuild()
        {
            Rebuild();
            _dirty = false;
        }

        protected abstract void Rebuild();

        #endregion

    }
}
