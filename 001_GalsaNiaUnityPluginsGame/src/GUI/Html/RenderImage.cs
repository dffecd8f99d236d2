/*
 * Image element whose size is its pixel size divided by a canvas size in pixels.
 */
using DrateVik.TextBox;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.GUI.Html
{
    internal class RenderImage : RenderElement
    {

        #region public members

        public Texture Texture { get { return _image; } }

        #endregion

        #region private members

        private Texture _image;

        #endregion

        #region constructors

        public RenderImage(string id, Material material, Texture image, Vector2 canves) : base(id, material)
        {
            _image = image;
            _canves = canves;
        }

        #endregion

        #region from RenderElement

        protected override void Rebuild()
        {
            // For example, a 256x128 image on a 1024x1024 canvas gets width 0.25 and height 0.125;
            // the position stays as set.
            _renderRect.width = (float)_image.width / _canves.x;
            _renderRect.height = (float)_image.height / _canves.y;
        }

        #endregion

        #region private members
        private Vector2 _canves = Vector2.zero;

        #endregion

    }
}
