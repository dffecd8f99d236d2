namespace GalsaNia.Game.Core.Assets.Sequence.Actions
{
    /// <summary>
    /// Stands in for an action that does nothing.
    /// </summary>
    public class StubAction : SeqAction
    {
        protected override bool CompletesItself
        {
            get { return true; }
        }
    }
}
