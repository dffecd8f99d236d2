namespace GalsaNia.Game.Core.Assets.Sequence.Actions
{
    /// <summary>
    /// Plays the animation of a camera shot.
    /// </summary>
    public class CameraAnimationAction : SeqAction
    {
        public string Shot { get; set; }

        protected override bool CompletesItself
        {
            get { return true; }
        }
    }
}
