namespace GalsaNia.Game.Core.Assets
{
    /// <summary>
    /// Something that plays an animation on a scene object, so the animation can be preloaded.
    /// </summary>
    public interface IAnimationUser
    {
        string GetSceneObjectId();
        string GetAnimation();
    }
}
