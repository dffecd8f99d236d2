/*
 * Lays out a group's children in one row or one column and resizes the group to enclose them. Only
 * the coordinate along the chosen axis is set; the other stays as it was.
 */
namespace GalsaNia.UnityPlugins.Game.GUI
{
    using System;

    public class Group : Container
    {
        /// <summary>
        /// The layout enumerator.
        /// </summary>
        public enum Layout
        {
            Horizontal,
            Vertical,
            /// <summary>
            /// With Custom, no child is moved, and ApplyLayout sets the group's Width and Height to
            /// zero.
            /// </summary>
            Custom
        }

        public Group(string name)
            : base(name)
        {
        }

        /// <summary>
        /// Applies the layout.
        /// </summary>
        /// <param name="layout">The Layout.</param>
        public void ApplyLayout(Group.Layout layout)
        {
            int localWidth = 0;
            int localHeight = 0;

            if (layout == Group.Layout.Horizontal)
            {
                int currentX = 0;

                foreach (Container child in Children)
                {
                    // For example, children of widths 30 and 50 and heights 10 and 20 get X values
                    // 0 and 30, giving a Width of 80 and a Height of 20.
                    child.X = currentX;
                    currentX += child.Width;

                    localWidth += child.Width;
                    localHeight = Math.Max(localHeight, child.Height);
                }
            }
            else if (layout == Group.Layout.Vertical)
            {
                int currentY = 0;

                foreach (Container child in Children)
                {
                    child.Y = currentY;
                    currentY += child.Height;

                    localHeight += child.Height;
                    localWidth = Math.Max(localWidth, child.Width);
                }
            }

            // These sizes replace the group's previous size, even when that size was larger.
            Width = localWidth;
            Height = localHeight;
        }
    }
}
