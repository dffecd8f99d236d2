namespace GalsaNia.Game.Core.Assets
{
    /// <summary>
    /// A minigame of the chapter; its logic hears the minigame's events.
    /// </summary>
    public class Minigame : Asset
    {
    }
}
