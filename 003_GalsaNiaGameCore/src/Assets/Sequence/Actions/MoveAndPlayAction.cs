/*
 * A sequence step that names a character and an animation, exposes both through IAnimationUser,
 * and ends only when it sets Done itself.
 */
using GalsaNia.Game.Core.Assets;

namespace GalsaNia.Game.Core.Assets.Sequence.Actions
{
    /// <summary>
    /// Walks a character to an animation's origin and plays the animation.
    /// </summary>
    public class MoveAndPlayAction : SeqAction, IAnimationUser
    {
        public AssetReference MovingCharacterAsset { get; set; }
        public string AnimationName { get; set; }

        protected override bool CompletesItself
        {
            get { return true; }
        }

        public string GetSceneObjectId()
        {
            // Null when no character reference was set, so callers get no scene object id.
            return MovingCharacterAsset == null ? null : MovingCharacterAsset.AssetId;
        }

        public string GetAnimation()
        {
            return AnimationName;
        }
    }
}
