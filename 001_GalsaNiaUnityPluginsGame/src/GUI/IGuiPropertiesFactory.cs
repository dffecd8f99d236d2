/*
 * Creates a settings asset from a ScriptableObject at the given path.
 */
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.GUI
{
	public interface IGuiPropertiesFactory
	{
		void CreateSettingsAsset(ScriptableObject settings, string path);
	}
}
