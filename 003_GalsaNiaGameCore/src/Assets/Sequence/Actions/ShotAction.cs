namespace GalsaNia.Game.Core.Assets.Sequence.Actions
{
    /// <summary>
    /// Switches the camera to a shot, tweened or cut.
    /// </summary>
    public class ShotAction : SeqAction
    {
        public string Shot { get; set; }
        public bool Tween { get; set; }

        protected override bool CompletesItself
        {
            get { return true; }
        }
    }
}
