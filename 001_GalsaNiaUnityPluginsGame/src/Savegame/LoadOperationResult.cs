/*
 * Outcome of a load operation: success or failure.
 */
namespace GalsaNia.UnityPlugins.Game.Savegame
{
	public enum LoadOperationResult
	{
		Success,

		Failure
	}
}
