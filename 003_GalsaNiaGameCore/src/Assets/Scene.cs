namespace GalsaNia.Game.Core.Assets
{
    /// <summary>
    /// A scene of the chapter; its logic hears when the game enters it.
    /// </summary>
    public class Scene : Asset
    {
    }
}
