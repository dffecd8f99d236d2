/*
 * Selects whether a material animation targets a float value or a color.
 */
namespace GalsaNia.UnityPlugins.Game.Behaviours.Util
{
	public enum MaterialAnimationType
	{
		Float = 0,
		Color
	}
}
