/*
 * Defines the contract for playing, crossfading and completing animation clips, and for reading
 * their absolute or normalized playback time. An optional animation reference can be passed along
 * when a clip is started.
 */
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours.AutoAnimation.PlaybackProvider
{
    public interface IAnimationPlaybackProvider
    {
        void PlayAnimation(AnimationClip clip, AnimationReference reference = null);        
        void CrossfadeAnimation(AnimationClip clip, float fadeLength, AnimationReference reference = null);
        float GetTime(AnimationClip clip);
        float GetNormalizedTime(AnimationClip clip);
        void CompleteAnimation(AnimationClip clip);
        /// <summary>
        /// sets the behaviour to no active animation state
        /// </summary>
        void SetNoActiveAnimation();
    }
}
