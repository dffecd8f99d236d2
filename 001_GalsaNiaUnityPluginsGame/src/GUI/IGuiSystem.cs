/*
 * Looks up GUI fonts by name and turns text keys into localized strings.
 */
namespace GalsaNia.UnityPlugins.Game.GUI
{
	public interface IGuiSystem
	{
		GuiFont GetFont(string name);
		string Localize(string key);
	}
}
