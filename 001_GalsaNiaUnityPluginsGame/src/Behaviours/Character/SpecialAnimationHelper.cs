/*
 * Plays arbitrary clips through an existing Animator by overriding two fixed clip slots,
 * "SpecialA" and "SpecialB", in its controller. Play writes the clip into the current slot and
 * restarts that state. Crossfade moves to the other slot, so the clip it fades from stays assigned
 * during the transition. Both go through AssignClips, which rebuilds an override controller around
 * the original controller and resumes whatever state was playing.
 */
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Character
{
    public class SpecialAnimationHelper
    {
        int currentIndex = 0;
        Animator _animator;
        RuntimeAnimatorController _controller;


        /// <summary>
        /// Each name is used both as an override key in AssignClips and as a state name for Play
        /// and CrossFade, so the base controller must use it for both.
        /// </summary>
        string[] states = new string[] { "SpecialA", "SpecialB" };
        AnimationClip[] clips = new AnimationClip[2];

        public SpecialAnimationHelper(Animator animator)
        {
            _animator = animator;
            _controller = animator.runtimeAnimatorController;
        }

        public void Play(AnimationClip clip)
        {
            this.clips[currentIndex] = clip;
            AssignClips();
            _animator.Play(states[currentIndex], 0, 0f);
            // Two zero-length updates apply the new state at once without advancing time.
            _animator.Update(0f);
            _animator.Update(0f);
        }

        public void Crossfade(AnimationClip clip, float fadeTime)
        {
            if (clips[currentIndex] == null)
            {
                Play(clip);
                return;
            }

            // The transition length is given relative to the current clip: 0.5 seconds over a 2
            // second clip gives 0.25.
            float relativeFadeTime = fadeTime / clips[currentIndex].length;

            // Wraps 0 to 1 and back to 0, so the slot being faded out is never overwritten.
            currentIndex++;
            if (currentIndex >= states.Length)
                currentIndex = 0;

            clips[currentIndex] = clip;
            AssignClips();

            _animator.CrossFade(states[currentIndex], relativeFadeTime, 0, 0f);
        }


        void AssignClips()
        {
            AnimatorOverrideController ctrl = new AnimatorOverrideController();
            ctrl.runtimeAnimatorController = _controller;

            for (int i = 0; i < states.Length; i++)
                ctrl[states[i]] = clips[i];

            // The playing state's hash and normalized time are read before the controller is
            // swapped and then replayed, so the swap does not restart the current animation.
            AnimatorStateInfo info = _animator.GetCurrentAnimatorStateInfo(0);
            _animator.runtimeAnimatorController = ctrl;
            _animator.Play(info.nameHash, 0, info.normalizedTime);
            _animator.Update(0f);
            _animator.Update(0f);
        }

    }
}
