/*
 * Draws a mesh with a material into a screen rectangle at a z depth, optionally with explicit
 * bounds.
 */
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.GUI
{
	public interface IGuiRenderTarget
	{
		void Draw(Mesh mesh, Material material, Vector2 topLeft, Vector2 bottomRight, int zDepth);
		void Draw(Mesh mesh, Material _material, Vector2 ScreenTopLeft, Vector2 ScreenBottomRight, Bounds bounds, int ZDepth);
	}
}
