namespace GalsaNia.Game.Core.Assets.Sequence.Actions
{
    /// <summary>
    /// Waits for Duration seconds.
    /// </summary>
    public class WaitAction : SeqAction
    {
    }
}
