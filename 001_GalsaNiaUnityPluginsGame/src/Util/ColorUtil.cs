/*
 * Color helpers: an extension that returns a copy of a color with a new alpha, and Mix, a
 * per-channel linear blend where delta 0 gives from and 1 gives to, with no clamping.
 */
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Util
{
	public static class ColorUtil
	{
		public static Color ChangeAlpha(this Color c, float a) {
			c.a = a;
			return c;
		}
		
		public static Color Mix(Color from, Color to, float delta) {
			return new Color(
				from.r + delta * (to.r-from.r),
				from.g + delta * (to.g-from.g),
				from.b + delta * (to.b-from.b),
				from.a + delta * (to.a-from.a)
			);
		}
	}
}
