/*
 * Outcome of a save operation: success or failure.
 */
using GalsaNia.Game.Core.Util.EventArguments;
namespace GalsaNia.UnityPlugins.Game.Savegame
{
	public enum SaveOperationResult
	{
		Success,

		Failed
	}
}
