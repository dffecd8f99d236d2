/*
 * Converts Pixelpracht vectors and colors to Unity types and Unity vectors back to Pixelpracht
 * vectors, casting Pixelpracht components to float where Unity needs them.
 */
using Pixelpracht.Geometry2D;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Util
{
	public static class Extensions
	{
		public static Vector2 ToUnityVector(this Vector2D v)
		{
			return new Vector2((float)v.X, (float)v.Y);
		}
		
		public static Vector2D ToPixelprachtVector(this Vector2 v)
		{
			return new Vector2D(v.x, v.y);
		}
		
		public static Color ToUnityColor(this Pixelpracht.Drawing.Color c)
		{
			return new Color((float)c.Red, (float)c.Green, (float)c.Blue, (float)c.Alpha);
		}
	}
}
