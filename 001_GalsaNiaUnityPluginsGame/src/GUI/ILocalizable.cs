/*
 * Internal contract for objects that refresh their localized content on request.
 */
namespace GalsaNia.UnityPlugins.Game.GUI
{
	internal interface ILocalizable
	{
		void Localize();
	}
}
