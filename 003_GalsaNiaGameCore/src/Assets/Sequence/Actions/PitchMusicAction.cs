namespace GalsaNia.Game.Core.Assets.Sequence.Actions
{
    /// <summary>
    /// Lowers the music pitch to nothing over Time seconds.
    /// </summary>
    public class PitchMusicAction : SeqAction
    {
        public float Time { get; set; }

        protected override bool CompletesItself
        {
            get { return true; }
        }
    }
}
