/*
 * Two-call contract, Push and Pull, for a GUI properties object.
 */
namespace GalsaNia.UnityPlugins.Game.GUI
{
	public interface IGuiProperties
	{
		void Push();
		void Pull();
	}
}
