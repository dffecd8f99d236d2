namespace GalsaNia.Game.Core.Assets.Sequence.Actions
{
    /// <summary>
    /// Turns a character to look at a target.
    /// </summary>
    public class FocusAction : SeqAction
    {
        public string Character { get; set; }
        public string Target { get; set; }
        public bool TurnAllowed { get; set; }

        public FocusAction()
        {
            TurnAllowed = true;
        }

        protected override bool CompletesItself
        {
            get { return true; }
        }
    }
}
