/*
 * Plays clips through a legacy Animation component. Each play or crossfade first re-registers the
 * clip under its own name, set to clamp forever and rewound to the start, then starts it by that
 * name. Time queries read the state registered under the clip's name and return 0 when the clip is
 * null or has no such state. Completing a clip removes it from the component.
 */
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours.AutoAnimation.PlaybackProvider
{
    public class LegacyPlaybackProvider : IAnimationPlaybackProvider
    {
        private Animation _legacyComponent;

        public LegacyPlaybackProvider(Animation animation)
        {
            _legacyComponent = animation;
        }

        public void PlayAnimation(AnimationClip clip, AnimationReference reference = null)
        {
            AssignAnimation(clip);
            _legacyComponent.Play(clip.name);
        }

        public void CrossfadeAnimation(AnimationClip clip, float fadeLenght, AnimationReference reference = null)
        {
            AssignAnimation(clip);
            _legacyComponent.CrossFade(clip.name, fadeLenght);
        }

        public float GetNormalizedTime(AnimationClip clip)
        {
            if (clip == null)
            {
                return 0f;
            }

            AnimationState state = _legacyComponent[clip.name];
            if (state != null)
            {
                return state.normalizedTime;
            }

            return 0f;
        }

        public float GetTime(AnimationClip clip)
        {
            if (clip == null)
            {
                return 0f;
            }

            AnimationState state = _legacyComponent[clip.name];
            if (state != null)
            {
                return state.time;
            }

            return 0f;
        }

        public void CompleteAnimation(AnimationClip clip)
        {
            RemoveAnimation(clip);
        }

        private void AssignAnimation(AnimationClip clip)
        {
            // Removing any clip already registered under the same name means the component then
            // holds the clip object just passed in. ClampForever keeps sampling the last frame
            // after the end is reached, and resetting normalizedTime restarts a clip that was
            // already running.
            if (_legacyComponent.GetClip(clip.name) != null)
            {
                _legacyComponent.RemoveClip(clip.name);
            }
            _legacyComponent.AddClip(clip, clip.name);
            _legacyComponent[clip.name].wrapMode = WrapMode.ClampForever;
            _legacyComponent[clip.name].normalizedTime = 0f;
        }

        private void RemoveAnimation(AnimationClip clip)
        {
            _legacyComponent.RemoveClip(clip);
        }

        public void SetNoActiveAnimation()
        {
        }
    }
}
