/*
 * Dialog text layout settings kept as an asset: font size, line spacing, fixed and relative width,
 * padding and kerning offset. It also holds arrays of colors, border colors and text styles.
 */
using GalsaNia.UnityPlugins.Game.GUI.Markup;

namespace GalsaNia.UnityPlugins.Game.View.Properties
{
	using UnityEngine;

	public class GlobalDialogSettings : ScriptableObject
	{
		public int FontSize         = 24;
		public int LineSpacing      = 30;
		public int Width            = 300;
		public float RelativeWidth  = .6f;
		public int Padding          = 20;
        public float KerningOffset;

		public Color[] Colors;

		public Color[] BorderColors;

		public TextStyle[] Styles;
	}
}
