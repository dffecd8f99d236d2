/*
 * Describes a rectangle as fractions of the screen. Top and left are measured from the top-left
 * corner, while bottom and right are measured inward from the bottom and right edges. It converts
 * implicitly to a pixel Rect using the current screen size.
 */
using System;
using System.Linq;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Util
{
    [System.Serializable]
    public class RelativeRect
    {
        public float top;
        public float left;
        public float bottom; // this is the distance from the bottom of the screen (gui)
        public float right;  // this is the distance from the right side of the screen (gui)

        public float TopPos
        {
            get
            {
                return top;
            }
        }

        public float LeftPos
        {
            get
            {
                return left;
            }
        }

        /// <summary>
        /// Turns the bottom margin into a coordinate measured from the top; e.g. bottom 0.1 gives
        /// 0.9.
        /// </summary>
        public float BottomPos
        {
            get
            {
                return 1.0f - bottom;
            }
        }

        public float RightPos
        {
            get
            {
                return 1.0f - right;
            }
        }

        /// <summary>
        /// Subtracts the given margins from each side, so positive values grow the rectangle
        /// outward.
        /// </summary>
        public RelativeRect Expand(RelativeRect rect)
        {
            return new RelativeRect
            {
                top = top - rect.top,
                left = left - rect.left,
                bottom = bottom - rect.bottom,
                right = right - rect.right
            };
        }

        /// <summary>
        /// Example on a 1000x800 screen: top 0.1, left 0.2, bottom 0.1 and right 0.2 give t=80,
        /// l=200, b=720 and r=800, so the result is Rect(200, 80, 600, 640).
        /// </summary>
        public static implicit operator Rect(RelativeRect rect)
        {
            float t = Screen.height * rect.top;
            float l = Screen.width * rect.left;
            float b = Screen.height - Screen.height * rect.bottom;
            float r = Screen.width - Screen.width * rect.right;
            return new Rect(l, t, r - l, b - t);
        }
    }
}
