/*
 * Marks an object that may be picked and carries a settable tooltip.
 */
namespace GalsaNia.UnityPlugins.Game.GUI.Interaction
{
	public interface IPickable
	{
		string ToolTip		{ get; set; }
		bool IsPickable();
	}
}
