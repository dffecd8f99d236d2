namespace GalsaNia.Game.Core.Assets.Sequence.Actions
{
    /// <summary>
    /// Makes a character step aside for the avatar.
    /// </summary>
    public class RetireAction : SeqAction
    {
        public string Character { get; set; }

        protected override bool CompletesItself
        {
            get { return true; }
        }
    }
}
