/*
 * Screen-layout helpers for GUI elements. Clamp shifts a container or point by whole pixels so it
 * lies inside a frame. GetAllVisibleRects collects the screen rectangles of visible, substantial
 * elements in a tree, which can serve as the avoid list for Avoid. ClampAndAvoid clamps a
 * container first and then moves it out of overlaps with those rectangles. Align sets a
 * container's anchor and origin together to one of seven positions.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.GUI
{
	public static class Utilities
	{
		/// <summary>
		/// Left and top are corrected before right and bottom, so a container larger than the frame
		/// ends up with its right and bottom edges on the frame.
		/// </summary>
		public static void Clamp(Container container, Rect frame)
		{
			if (container.ScreenTopLeft.x < frame.xMin)
			{
				container.X += (int)(frame.xMin - container.ScreenTopLeft.x);
			}
			if (container.ScreenTopLeft.y < frame.yMin)
			{
				container.Y += (int)(frame.yMin - container.ScreenTopLeft.y);
			}
			if (container.ScreenBottomRight.x > frame.xMax)
			{
				container.X += (int)(frame.xMax - container.ScreenBottomRight.x);
			}
			if (container.ScreenBottomRight.y > frame.yMax)
			{
				container.Y += (int)(frame.yMax - container.ScreenBottomRight.y);
			}
		}

		/// <summary>
		/// Offsets are truncated to whole numbers, so a point 2.6 left of the frame moves 2 and
		/// stays 0.6 outside.
		/// </summary>
		public static Vector2 Clamp(Vector2 pos, Rect frame)
		{
			if (pos.x < frame.xMin)
			{
				pos.x += (int)(frame.xMin - pos.x);
			}
			if (pos.y < frame.yMin)
			{
				pos.y += (int)(frame.yMin - pos.y);
			}
			if (pos.x > frame.xMax)
			{
				pos.x += (int)(frame.xMax - pos.x);
			}
			if (pos.y > frame.yMax)
			{
				pos.y += (int)(frame.yMax - pos.y);
			}
			return pos;
		}

		/// <summary>
		/// Yields lazily in depth-first pre-order; children are visited even when their parent is
		/// hidden or not substantial.
		/// </summary>
		public static IEnumerable<Rect> GetAllVisibleRects(AbstractGuiElement root)
		{
			if (root is Drawable && (root as Drawable).Visible && (root as Drawable).Substantial)
			{
				yield return root.ScreenRect;
			}
			foreach(var child in root.Children)
			{
				foreach(var crect in GetAllVisibleRects(child))
				{
					yield return crect;
				}
			}
		}

		/// <summary>
		/// Returns null when rect overlaps nothing or depth runs out. Overlap means edges crossing
		/// on both axes, or one rectangle holding the other's centre. Only the first overlapping
		/// rectangle is handled per call, and every match branches into two recursive calls, so
		/// depth caps the work.
		/// </summary>
		public static Rect? Avoid(Rect rect, Rect clamp, IEnumerable<Rect> avoids, int depth)
		{
			depth--;
			if (depth < 0) return null;
			float dx = 0;
			float dy = 0;
			Rect? r1, r2;
			r1 = r2 = null;
			foreach (var halo in avoids)
			{
				if ((rect.xMax > halo.xMin && rect.xMax < halo.xMax || halo.xMax > rect.xMin && halo.xMax < rect.xMax)
					&& (rect.yMax > halo.yMin && rect.yMax < halo.yMax || halo.yMax > rect.yMin && halo.yMax < rect.yMax)
					|| rect.Contains(halo.center) || halo.Contains(rect.center))
				{
					// The push goes towards the clamp centre: for rect 100..150, halo 120..200 and
					// clamp centre 400, dx = 200 - 100 = 100, putting rect at 200..250.
					dx = (int)((rect.center.x < clamp.center.x) ? (halo.xMax - rect.xMin) : (halo.xMin - rect.xMax));
					dy = (int)((rect.center.y < clamp.center.y) ? (halo.yMax - rect.yMin) : (halo.yMin - rect.yMax));
					r1 = new Rect(rect.xMin + dx, rect.yMin, rect.width, rect.height);
					var r1b = Avoid(r1.Value, clamp, avoids, depth);
					if (r1b.HasValue) r1 = r1b;
					r2 = new Rect(rect.xMin, rect.yMin + dy, rect.width, rect.height);
					var r2b = Avoid(r2.Value, clamp, avoids, depth);
					if (r2b.HasValue) r2 = r2b;
					// Of the horizontal and vertical candidates, each already refined recursively,
					// the one closer to the original centre wins.
					return (Vector2.Distance(rect.center, r1.Value.center) < Vector2.Distance(rect.center, r2.Value.center))
							? r1 : r2;
				}
			}
			return null;
		}

		public static void ClampAndAvoid(Container container, Rect clamp, IEnumerable<Rect> avoids)
		{
			Clamp(container, clamp);
			Rect rect = container.ScreenRect;
			// Allows ten levels of nested moves.
			var halo = Avoid(rect, clamp, avoids, 10);
			if (halo.HasValue)
			{
				container.X += (int)(halo.Value.xMin - rect.xMin);
				container.Y += (int)(halo.Value.yMin - rect.yMin);
			}
		}

		/// <summary>
		/// Each helper sets the anchor and origin to the same side on both axes.
		/// </summary>
		public static class Align
		{
			public static void TopLeft(Container c)
			{
				c.VAnchor = Container.VerticalAlignment.Top;
				c.VOrigin = Container.VerticalAlignment.Top;
				c.HAnchor = Container.HorizontalAlignment.Left;
				c.HOrigin = Container.HorizontalAlignment.Left;
			}
			public static void TopRight(Container c)
			{
				c.VAnchor = Container.VerticalAlignment.Top;
				c.VOrigin = Container.VerticalAlignment.Top;
				c.HAnchor = Container.HorizontalAlignment.Right;
				c.HOrigin = Container.HorizontalAlignment.Right;
			}
			public static void BottomLeft(Container c)
			{
				c.VAnchor = Container.VerticalAlignment.Bottom;
				c.VOrigin = Container.VerticalAlignment.Bottom;
				c.HAnchor = Container.HorizontalAlignment.Left;
				c.HOrigin = Container.HorizontalAlignment.Left;
			}
			public static void BottomRight(Container c)
			{
				c.VAnchor = Container.VerticalAlignment.Bottom;
				c.VOrigin = Container.VerticalAlignment.Bottom;
				c.HAnchor = Container.HorizontalAlignment.Right;
				c.HOrigin = Container.HorizontalAlignment.Right;
			}
			public static void CenterCenter(Container c)
			{
				c.VAnchor = Container.VerticalAlignment.Center;
				c.VOrigin = Container.VerticalAlignment.Center;
				c.HAnchor = Container.HorizontalAlignment.Center;
				c.HOrigin = Container.HorizontalAlignment.Center;
			}
			public static void CenterLeft(Container c)
			{
				c.VAnchor = Container.VerticalAlignment.Center;
				c.VOrigin = Container.VerticalAlignment.Center;
				c.HAnchor = Container.HorizontalAlignment.Left;
				c.HOrigin = Container.HorizontalAlignment.Left;
			}
			public static void CenterRight(Container c)
			{
				c.VAnchor = Container.VerticalAlignment.Center;
				c.VOrigin = Container.VerticalAlignment.Center;
				c.HAnchor = Container.HorizontalAlignment.Right;
				c.HOrigin = Container.HorizontalAlignment.Right;
			}
		}
	}
}
