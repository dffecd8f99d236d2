/*
 * Adapts the playback interface to an AvatarController, forwarding play, crossfade and time
 * queries with the same clip and reference.
 */
using GalsaNia.UnityPlugins.Game.Behaviours.Character;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours.AutoAnimation.PlaybackProvider {
    public class AvatarPlaybackProvider : IAnimationPlaybackProvider {
        private AvatarController _avatarController;

        public AvatarPlaybackProvider(AvatarController avatarController) {
            _avatarController = avatarController;
        }

        public void PlayAnimation(AnimationClip clip, AnimationReference reference = null) {
            _avatarController.PlayAnimation(clip, reference);
        }

        public void CrossfadeAnimation(AnimationClip clip, float fadeLength, AnimationReference reference = null) {
            _avatarController.CrossfadeAnimation(clip, fadeLength, reference);
        }

        public float GetNormalizedTime(AnimationClip clip) {
            return _avatarController.GetAnimationNormalizedTime(clip);
        }

        public float GetTime(AnimationClip clip) {
            return _avatarController.GetAnimationTime(clip);
        }

        /// <summary>
        /// Empty: completion makes no call on the avatar.
        /// </summary>
        public void CompleteAnimation(AnimationClip clip) {
        }

        /// <summary>
        /// The auto-animation controller calls this once when it finds nothing to play; it tells
        /// the avatar its special animation is done.
        /// </summary>
        public void SetNoActiveAnimation() {
            _avatarController.SpecialAnimationDone();
        }
    }
}
