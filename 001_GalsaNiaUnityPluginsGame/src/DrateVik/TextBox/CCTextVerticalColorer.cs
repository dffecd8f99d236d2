/*
 * Recolors a text mesh as a vertical gradient from bottomColor to topColor. Each drawn glyph's
 * quad takes its bottom color from the height of vertex 0 and its top color from vertex 2, both
 * normalized between the text's min and max bounds, and the colors array is then written back to
 * the mesh.
 */
using UnityEngine;

namespace DrateVik.TextBox {

	/// <summary>
	/// colors the vertical which make the text look graduate
	/// </summary>
	public sealed class CCTextVerticalColorer : CCTextModifier {
		
		public Color topColor = Color.white;
		public Color bottomColor = Color.red;
		
		public override void Modify (CCText text) {
			float yMin = text.minBounds.y;
			float yMultiplier = 1f / (text.maxBounds.y - yMin);
			
			Vector3[] vertices = text.vertices;
			Color[] colors = text.colors;
			for (int i = 0, charIndex = 0, lenght = text.Length; i < lenght; i++) {
				char c = text[i];
				// Glyphs at or below the space code point are skipped without advancing charIndex,
				// so quads are counted only for drawn glyphs. For example, a glyph resting on
				// minBounds gets downColor 0, which is pure bottomColor.
				if (c <= ' ') {
					continue;
				}
				
				float downColor;
				float upColor;
				
				downColor = (vertices[charIndex].y - yMin) * yMultiplier;
				
				upColor = (vertices[charIndex+2].y - yMin) * yMultiplier;

				
				Color bC = Color.Lerp(bottomColor, topColor, downColor);
				Color tC = Color.Lerp(bottomColor, topColor, upColor);
				colors[charIndex] = bC;
				colors[charIndex + 1] = bC;
				colors[charIndex + 2] = tC;
				colors[charIndex + 3] = tC;
				charIndex+=4;
			}
			text.mesh.colors = colors;
		}
	}
}
