/*
 * Describes a rectangle inset from its parent's screen rectangle by four pixel margins. Each
 * margin setter calls UpdateProperties, and the values are not range-checked.
 */
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.GUI
{
    public class Margin : AbstractGuiElement
    {
        private int _top = 0;
        private int _bottom = 0;
        private int _left = 0;
        private int _right = 0;

        public Margin(string name)
            :base (name)
        {

        }
		
		public int Top
		{
			get
			{
				return _top;
			}
			set
			{
				_top = value;
                UpdateProperties();
			}
		}
		public int Bottom
		{
			get
			{
				return _bottom;
			}
			set
			{
                _bottom = value;
                UpdateProperties();
			}
		}
		public int Left
		{
			get
			{
				return _left;
			}
			set
			{
                _left = value;
                UpdateProperties();
            }
		}
		public int Right
		{
			get
			{
				return _right;
			}
			set
			{
                _right = value;
                UpdateProperties();
            }
        }

        /// <summary>
        /// The rectangle is recomputed from the parent on every read; for example, a parent
        /// spanning x 0 to 100 with Left 10 and Right 5 gives x 10 to 95. Negative margins make it
        /// larger than the parent. With no parent, an empty rect at the origin is returned.
        /// </summary>
        public override Rect ScreenRect
        {
            get
            {
                if (Parent != null)
                {
                    Rect rect = Parent.ScreenRect;
                    rect.xMin += _left;
                    rect.xMax -= _right;
                    rect.yMin += _top;
                    rect.yMax -= _bottom;
                    return rect;
                }
                return new Rect();
            }
        }
    }
}
