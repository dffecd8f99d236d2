using GalsaNia.Game.Core.Assets;

namespace GalsaNia.Game.Core.Assets.Sequence.Actions
{
    /// <summary>
    /// A character speaks a text: its audio plays and its text shows as Show says; Done when the
    /// audio ends.
    /// </summary>
    public class SpeachAction : SeqAction
    {
        public enum ShowMode
        {
            Default,
            Show,
            Hide
        }

        /// <summary>
        /// Whether Skip may cut the speech short.
        /// </summary>
        protected bool skipable = true;

        public AssetReference Text { get; set; }
        public ShowMode Show { get; set; }
        public bool ManualPalcement { get; set; }
        public float X { get; set; }
        public float Y { get; set; }

        /// <summary>
        /// Seconds before the audio starts.
        /// </summary>
        public float Delay { get; set; }

        public bool Skipable
        {
            get { return skipable; }
            set { skipable = value; }
        }

        protected override bool CompletesItself
        {
            get { return true; }
        }
    }
}
