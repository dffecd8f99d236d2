namespace GalsaNia.Game.Core.Application
{
    /// <summary>
    /// What the engine side makes of an asset's &lt;visualisation&gt; node; the game core only
    /// hands it through.
    /// </summary>
    public class Visualisation
    {
    }
}
