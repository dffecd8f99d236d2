namespace GalsaNia.Game.Core.Assets.Sequence.Actions
{
    /// <summary>
    /// An action that tweens a camera image effect to new parameters over TweenDuration seconds
    /// and is Done when the effect reports the end.
    /// </summary>
    public class GenerateImageEffectSequenceAction : SeqAction
    {
        public delegate void AnimationFinishedCallback();

        public float TweenDuration { get; set; }

        protected override bool CompletesItself
        {
            get { return true; }
        }
    }
}
