using GalsaNia.Game.Core.Assets;

namespace GalsaNia.Game.Core.Assets.Sequence.Actions
{
    /// <summary>
    /// Walks a character to the origin of an animation.
    /// </summary>
    public class MoveToAnimoAction : SeqAction
    {
        public AssetReference MovingCharacterAsset { get; set; }
        public string AnimationName { get; set; }

        protected override bool CompletesItself
        {
            get { return true; }
        }
    }
}
