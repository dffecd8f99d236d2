namespace GalsaNia.Game.Core.Assets.Sequence.Actions
{
    /// <summary>
    /// Plays a sound on a scene object; waits for its end when Blocking.
    /// </summary>
    public class SoundAction : SeqAction
    {
        public string SceneObjectId { get; set; }
        public string SoundId { get; set; }
        public float Volume { get; set; }

        public SoundAction()
        {
            Volume = 1f;
        }

        protected override bool CompletesItself
        {
            get { return true; }
        }
    }
}
