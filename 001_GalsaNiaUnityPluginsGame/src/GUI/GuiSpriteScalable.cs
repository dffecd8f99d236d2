/*
 * Sizes a sprite as a base size times a scale factor, and starts the "focus" and "unfocus" effect
 * groups when the pointer enters or leaves it.
 */
using UnityEngine;

using NGui = GalsaNia.UnityPlugins.Game.GUI;

namespace GalsaNia.UnityPlugins.Game.GUI
{
    public class GuiSpriteScalable : GuiSprite
    {
        private float _scaleX = 1;
        private float _scaleY = 1;

        /// <summary>
        /// -1 until a base size is given through BaseWidth, BaseHeight or the constructor.
        /// </summary>
        private int _baseWidth = -1;
        private int _baseHeight = -1;

        public int BaseWidth
        {
            get
            {
                return _baseWidth;
            }
            set
            {
                // Also sets the current width, so the sprite shows at base size until a scale is
                // set again.
                base.Width = value;
                _baseWidth = value;
            }
        }
        
        public int BaseHeight
        {
            get
            {
                return _baseHeight;
            }
            set
            {
                base.Height = value;
                _baseHeight = value;
            }
        }

        public GuiSpriteScalable(string name) : base(name) { }

        /// <summary>
        /// Stores the base sizes without touching Width and Height, which stay at GuiSprite's 100
        /// until a scale is set.
        /// </summary>
        public GuiSpriteScalable(string name, int baseWidth, int baseHeight):base(name)
        {
            _baseWidth = baseWidth;
            _baseHeight = baseHeight;
        }

        public float ScaleX
        {
            get
            {
                return _scaleX;
            }
            set
            {
                _scaleX = value;
                // The cast truncates toward zero. For example, base 100 with scale 1.337 gives
                // 133.
                Width = (int)(_baseWidth * _scaleX);
                UpdateProperties();
            }
        }

        public float ScaleY
        {
            get
            {
                return _scaleY;
            }
            set
            {
                _scaleY = value;
                Height = (int)(_baseHeight * _scaleY);
                UpdateProperties();
            }
        }

        public float Scale
        {
            set
            {
                ScaleX = value;
                ScaleY = value;
            }
        }


        internal override void MouseEnter()
        {
            base.MouseEnter();
            StartEffect("focus");
        }

        internal override void MouseLeave()
        {
            base.MouseLeave();
            StartEffect("unfocus");
        }
    }
}
