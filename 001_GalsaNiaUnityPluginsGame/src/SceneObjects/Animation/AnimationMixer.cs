/*
 * Declares an AnimationMixer class with no members, visible only inside this assembly.
 */
namespace GalsaNia.UnityPlugins.Game.SceneObjects.Animation
{
    class AnimationMixer
    {
    }
}
