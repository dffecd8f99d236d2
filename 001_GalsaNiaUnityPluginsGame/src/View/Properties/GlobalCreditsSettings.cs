/*
 * Credits layout settings kept in a ScriptableObject asset: a font name and size for each text
 * kind (title, function, name, group name), the padding between entries, the scroll speed and the
 * content width. The field initializers act as defaults for new assets, and a saved asset can
 * override them.
 */
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.View.Properties
{
	public class GlobalCreditsSettings : ScriptableObject
	{
		public string TitleFontName = "default";
		public string FunctionFontName = "default";
		public string NameFontName = "default";
		public string GroupNameFontName = "default";
		public int TitleFontSize = 40;
		public int FunctionFontSize = 30;
		public int NameFontSize = 20;
		public int GroupNameFontSize = 18;
		public int TitlePadding = 15;
		public int FunctionPadding = 10;
		public int NamePadding = 5;
		public int ElementPadding = 20;
		public float ScrollSpeed = 50.0f;

		public int ContentWidth = 700;
	}
}
