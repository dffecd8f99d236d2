/*
 * Declares a parameterless callback, invoked without arguments when an animation finishes.
 */
namespace GalsaNia.UnityPlugins.Game.Behaviours.Cameras.FX
{
	public delegate void AnimationFinishedCallback();
}
