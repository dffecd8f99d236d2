/*
 * Internal contract for actions that need the game application injected.
 */
namespace GalsaNia.UnityPlugins.Game.Sequence
{
	internal interface IUnityAction
	{
		void SetApplication(AbstractGameApplication application);
	}
}
