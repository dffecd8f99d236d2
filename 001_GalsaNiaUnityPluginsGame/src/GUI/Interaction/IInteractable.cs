namespace GalsaNia.UnityPlugins.Game.GUI.Interaction
{
	/// <summary>
	/// An element the cursor can point at and click, with a tooltip.
	/// </summary>
	public interface IInteractable
	{
		string ToolTip		{ get; }
		bool IsPickable();
		bool IsClickable();
	}
}
