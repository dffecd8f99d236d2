/*
 * Holds the settings of a book-style menu as a Unity asset: named sound clips, source rects for
 * the left, right, front and back pages, one padding shared by all pages, animation speed and text
 * colors. The screen rect of each page is its source rect inset by the padding: the width loses
 * the left and right padding and the height loses the top and bottom. The left and back pages
 * shift X by the left padding, while the right and front pages shift it by the right padding.
 */
using GalsaNia.UnityPlugins.Game.Behaviours.Audio;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.View.Properties
{
    public class GlobalSpecialMenuBookSettings : ScriptableObject
    {
        /// <summary>
        /// Inset amounts in whole units, applied to each page source rect.
        /// </summary>
        [System.Serializable]
        public class Padding
        {
            public int Top;
            public int Bottom;
            public int Right;
            public int Left;
        }
        /// <summary>
        /// A serializable integer rectangle whose max edges are origin plus size.
        /// </summary>
        [System.Serializable]
        public class Rect
        {
            public int X;
            public int Y;
            public int Width;
            public int Height;

            public int XMin
            {
                get
                {
                    return X;
                }
            }
            public int XMax
            {
                get
                {
                    return X + Width;
                }
            }
            public int YMin
            {
                get
                {
                    return Y;
                }
            }
            public int YMax
            {
                get
                {
                    return Y + Height;
                }
            }

            public Rect(int x, int y, int width, int height)
            {
                X = x;
                Y = y;
                Width = width;
                Height = height;
            }

            /// <summary>
            /// Lets this rect be used where a UnityEngine.Rect is expected, with values converted
            /// to float.
            /// </summary>
            public static implicit operator UnityEngine.Rect(Rect r)
            {
                return new UnityEngine.Rect(r.X, r.Y, r.Width, r.Height);
            }
        }

        public SfxCollection.Sfx[] SfxClips;

        public Rect PageLeftSourceRect;
        public Rect PageRightSourceRect;
        public Rect PageFrontSourceRect;
        public Rect PageBackSourceRect;

        public Padding PageSourcePadding;

        /// <summary>
        /// Defaults to 1.0 when the asset does not set it.
        /// </summary>
        public float AnimationSpeed = 1.0f;
        public Color LabelTextColor;
        public Color DefaultTextColor;
        public Color HoverTextColor;
        public Color SelectedTextColor;
        public Color DisabledTextColor;

        /// <summary>
        /// First looks for an exact name match among entries that are non-null and have a clip.
        /// Otherwise it chooses at random among names starting with the given name; Random.Range
        /// with ints excludes the upper bound, so any index from 0 to Length-1 can come up.
        /// Example: "page" with "page_1" and "page_2" returns either one. Returns null if nothing
        /// matches or the array is null or empty.
        /// </summary>
        public SfxCollection.Sfx GetSfx(string name)
        {
            if (SfxClips != null && SfxClips.Length > 0)
            {
                SfxCollection.Sfx fx = System.Array.Find(SfxClips, sfx => sfx != null && sfx.Clip != null && sfx.Name.Equals(name));
                if(fx != null)
                {
                    return fx;
                }
                else
                {
                    SfxCollection.Sfx[] fxs = System.Array.FindAll(SfxClips, sfx => sfx != null && sfx.Clip != null && sfx.Name.StartsWith(name));
                    if(fxs.Length > 0)
                    {
                        return fxs[Random.Range(0, fxs.Length)];
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Builds a new array on each access in the order default, hover, selected, disabled.
        /// </summary>
        public Color[] TextColors { get { return new Color[] { this.DefaultTextColor, this.HoverTextColor, this.SelectedTextColor, this.DisabledTextColor }; } }

        /// <summary>
        /// Example: source (100, 50, 400, 600) with padding left 10, right 20, top 5 and bottom 15
        /// gives (110, 55, 370, 580).
        /// </summary>
        public Rect PageLeftScreenRect
        {
            get
            {
                return new Rect(
                    PageLeftSourceRect.X + PageSourcePadding.Left,
                    PageLeftSourceRect.Y + PageSourcePadding.Top,
                    PageLeftSourceRect.Width - (PageSourcePadding.Left + PageSourcePadding.Right),
                    PageLeftSourceRect.Height - (PageSourcePadding.Top + PageSourcePadding.Bottom));
            }
        }
        /// <summary>
        /// With the same example numbers, X becomes 120 here because the right padding is added,
        /// while the width is still 370.
        /// </summary>
        public Rect PageRightScreenRect
        {
            get
            {
                return new Rect(
                    PageRightSourceRect.X + PageSourcePadding.Right,
                    PageRightSourceRect.Y + PageSourcePadding.Top,
                    PageRightSourceRect.Width - (PageSourcePadding.Left + PageSourcePadding.Right),
                    PageRightSourceRect.Height - (PageSourcePadding.Top + PageSourcePadding.Bottom));
            }
        }
        /// <summary>
        /// X is offset by the right padding, as on the right page.
        /// </summary>
        public Rect PageFrontScreenRect
        {
            get
            {
                return new Rect(
                    PageFrontSourceRect.X + PageSourcePadding.Right,
                    PageFrontSourceRect.Y + PageSourcePadding.Top,
                    PageFrontSourceRect.Width - (PageSourcePadding.Left + PageSourcePadding.Right),
                    PageFrontSourceRect.Height - (PageSourcePadding.Top + PageSourcePadding.Bottom));
            }
        }
        /// <summary>
        /// X is offset by the left padding, as on the left page.
        /// </summary>
        public Rect PageBackScreenRect
        {
            get
            {
                return new Rect(
                    PageBackSourceRect.X + PageSourcePadding.Left,
                    PageBackSourceRect.Y + PageSourcePadding.Top,
                    PageBackSourceRect.Width - (PageSourcePadding.Left + PageSourcePadding.Right),
                    PageBackSourceRect.Height - (PageSourcePadding.Top + PageSourcePadding.Bottom));
            }
        }

    }
}
