namespace GalsaNia.Game.Core.Assets
{
    /// <summary>
    /// Something that sets a visual state of a scene object, so the state can be preloaded.
    /// </summary>
    public interface IVisualStateUser
    {
        string GetSceneObjectId();
        string GetVisualState();
    }
}
