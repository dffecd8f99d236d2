using GalsaNia.Game.Core.Assets;

namespace GalsaNia.Game.Core.Assets.Sequence.Actions
{
    /// <summary>
    /// Plays an animation on a scene object; Done when the animation ends.
    /// </summary>
    public class AnimationAction : SeqAction, IAnimationUser
    {
        public string SceneObjectId { get; set; }
        public string AnimationName { get; set; }
        public bool Force { get; set; }

        protected override bool CompletesItself
        {
            get { return true; }
        }

        public string GetSceneObjectId()
        {
            return SceneObjectId;
        }

        public string GetAnimation()
        {
            return AnimationName;
        }
    }
}
