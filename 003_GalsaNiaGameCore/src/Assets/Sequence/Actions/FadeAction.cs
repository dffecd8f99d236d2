using Pixelpracht.Drawing;

namespace GalsaNia.Game.Core.Assets.Sequence.Actions
{
    /// <summary>
    /// Fades the screen curtain to TargetColor over Time seconds.
    /// </summary>
    public class FadeAction : SeqAction
    {
        public Color TargetColor { get; set; }
        public float Time { get; set; }

        protected override bool CompletesItself
        {
            get { return true; }
        }
    }
}
