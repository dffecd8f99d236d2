/*
 * Generic contract for an object that supplies an override value of type T.
 */
namespace GalsaNia.UnityPlugins.Game.Behaviours.Cameras.Overrides
{
	public interface IOverrideProvider<T>
	{
		T GetOverride();
	}
}
