using GalsaNia.Game.Core.Assets;

namespace GalsaNia.Game.Core.Assets.Sequence.Actions
{
    /// <summary>
    /// Shows a spoken text in the retro text view.
    /// </summary>
    public class RetroSpeechAction : SeqAction
    {
        public AssetReference Text { get; set; }
        public bool Append { get; set; }

        protected override bool CompletesItself
        {
            get { return true; }
        }
    }
}
