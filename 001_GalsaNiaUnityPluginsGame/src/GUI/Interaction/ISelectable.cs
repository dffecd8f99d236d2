/*
 * Reports whether an object currently accepts clicks.
 */
namespace GalsaNia.UnityPlugins.Game.GUI.Interaction
{
	public interface ISelectable
	{
		bool IsClickable();
	}
}
