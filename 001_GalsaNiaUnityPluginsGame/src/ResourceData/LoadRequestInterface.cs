/*
 * Load request that is polled through Update, which returns a boolean status.
 */
namespace GalsaNia.UnityPlugins.Game.ResourceData
{
	public interface LoadRequest
	{
		bool Update();
	}
}
