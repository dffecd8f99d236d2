/*
 * Exposes the item asset that backs a GUI element.
 */
using GalsaNia.Game.Core.Assets;

namespace GalsaNia.UnityPlugins.Game.GUI
{
	public interface IGuiItemAsset
	{
		ItemAsset ItemAsset { get; }
	}
}
