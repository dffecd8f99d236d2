/*
 * Drives the legacy Animation component for AbstractAnimationProvider. It plays clips by name in a
 * coroutine, and once a clip stops it snaps to a named visual state, which poses the object at a
 * fixed time of a clip. Awake adds an "<clip>@end" state for each clip, so every finished playback
 * can hold its last frame. Visual-state changes are broadcast through VisualStateChanged.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using GalsaNia.Game.Core.Util;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours
{
    [AddComponentMenu("Fabrikam/Animation/Simple Animation Player")]
    [RequireComponent(typeof(Animation))]
    public class SimpleAnimationController : AbstractAnimationProvider
    {
        /// <summary>
        /// A named pose: a clip plus a rule for choosing the time to sample in it.
        /// </summary>
        [Serializable]
        public class SimpleVisualStateData
        {
            public string Name;
            public AnimationClip Animation;
            public IdleFrameMode FrameMode;
            /// <summary>
            /// Used only in Frame mode and divided by the clip's frame rate; frame 15 at 30 fps
            /// gives 0.5 seconds.
            /// </summary>
            public int Frame;

            public enum IdleFrameMode
            {
                Frame,
                Beginning,
                End
            }
        }

        public List<SimpleVisualStateData> visualStates;

        public EventUtil<VisualStateChangedEventHandler> VisualStateChanged = new EventUtil<VisualStateChangedEventHandler>();

        public void Awake()
        {
            // add "end" state to all animation states
            foreach (AnimationState animState in animation)
            {
                string stateName = animState.name + "@end";
                // An "@end" state already set in the inspector is kept, so it can override the
                // generated one.
                if (!visualStates.Exists((item) =>
                                         {
                                             return item.Name == stateName;
                                         }))
                {
                    SimpleVisualStateData state = new SimpleVisualStateData();
                    state.Animation = animState.clip;
                    state.FrameMode = SimpleVisualStateData.IdleFrameMode.End;
                    state.Name = stateName;
                    visualStates.Add(state);
                }
            }
        }

        public override bool CanPlayAnimation(string name)
        {
            // Returns true even for unknown names; PlayAnimation then reports Failed for those.
            return true;
        }

        public override void PrepareAnimation(string name, bool playTransitionAnimations = true)
        {
        }

        public override bool HasAnimation(string name)
        {
            return animation.GetClip(name) != null;
        }

        public override IEnumerable<string> GetAnimations()
        {
            foreach (AnimationState clip in animation)
                yield return clip.name;
        }

        public override bool IsPlaying(string name)
        {
            return animation.IsPlaying(name);
        }

        public override float GetTime(string name)
        {
            AnimationState animState = animation[name];
            if (animState != null)
                return animState.time;
            // Unknown names read as time 0.
            return 0;
        }

        public override void ForceTime(string name, float t)
        {
            AnimationState animState = animation[name];
            if (animState != null)
            {
                animState.time = t;
                // Sampling applies the pose at once instead of waiting for the next animation
                // update.
                gameObject.SampleAnimation(animState.clip, t);
            }
        }

        public override bool GetAnimationOrigin(string animationName, out Vector3 pos, out Quaternion rot)
        {
            pos = Vector3.zero;
            rot = Quaternion.identity;
            return false;
        }

        public override void PlayAnimation(string name, bool force = false, ApplicationActionCompleteCallback onComplete = null)
        {
            // An unknown clip reports Failed synchronously, and no coroutine starts.
            if (animation.GetClip(name) != null)
            {
                StartCoroutine(AsyncPlayAnimation(name, force, onComplete));
            }
            else
            {
                if (onComplete != null)
                {
                    onComplete(ApplicationActionResult.Failed);
                }
            }
        }

        private IEnumerator AsyncPlayAnimation(string name, bool force, ApplicationActionCompleteCallback onComplete = null)
        {
            // Force stops every playing clip and starts this one at once; otherwise CrossFade
            // blends from the current pose.
            if (force)
            {
                if (animation.isPlaying)
                    animation.Stop();
                animation.Play(name);
            }
            else
            {
                animation.CrossFade(name);
            }

            RaiseAnimationStarted(name);

            // Completion is reported only after IsPlaying turns false, polled at the end of each
            // frame.
            while (animation.IsPlaying(name))
            {
                yield return new WaitForEndOfFrame();
            }

            // Awake created an "@end" state for every clip, so this normally holds the clip's
            // final frame before Success is reported.
            SetVisualState(name + "@end");
            if (onComplete != null)
            {
                onComplete(ApplicationActionResult.Success);
            }
        }

        public override void SetVisualState(string name, bool force = false, ApplicationActionCompleteCallback onComplete = null)
        {
            SimpleVisualStateData state = visualStates.Find((s) => { return s.Name == name; });
            if (state != null)
            {
                // A state without a clip logs and returns, and onComplete is not called.
                if (state.Animation == null)
                {
                    Debug.LogWarning(string.Format("The VisualState '{0}' at '{1}' has no animation.", name, this.name));
                    return;
                }

                switch (state.FrameMode)
                {
                case SimpleVisualStateData.IdleFrameMode.Frame:
                    SetAnimationFrame(state.Animation.name, state.Frame / state.Animation.frameRate);
                    break;
                case SimpleVisualStateData.IdleFrameMode.Beginning:
                    SetAnimationFrame(state.Animation.name, 0);
                    break;
                case SimpleVisualStateData.IdleFrameMode.End:
                    // End mode samples at the clip's full length in seconds.
                    SetAnimationFrame(state.Animation.name, state.Animation.length);
                    break;
                }

                RaiseVisualStateChanged(name);

                if (onComplete != null)
                {
                    onComplete(ApplicationActionResult.Success);
                }
            }
            else
            {
                // The warning for an unknown state is logged only when a callback was supplied.
                if (onComplete != null)
                {
                    onComplete(ApplicationActionResult.Failed);
                    Debug.LogWarning(string.Format("The VisualState '{0}' is unknown at '{1}'", name, this.name));
                }
            }
        }

        public void ActivateAllParticleEmitters()
        {
            // Persistence-wrapped systems go first, so their playing flag is recorded. The second
            // pass then starts any child system still not playing.
            ParticleSystemPersistence[] ps = GetComponentsInChildren<ParticleSystemPersistence>();

            foreach(ParticleSystemPersistence p in ps)
                p.ActivateParticleSystem();

            ParticleSystem[] psEmitter = GetComponentsInChildren<ParticleSystem>();

            foreach (ParticleSystem p in psEmitter)
            {
                if (!p.isPlaying)
                    p.Play();
            }
        }

        public override void RegisterVisualStateChangedEvent(VisualStateChangedEventHandler handler)
        {
            VisualStateChanged += handler;
        }

        // Protected method used by SetVisualState, to ensure all event handlers get the message
        protected void RaiseVisualStateChanged(string newState)
        {
            VisualStateChanged.Invoke(this, newState);
        }

        public override string[] GetVisualStatesInfo()
        {
            // Names in list order, including the generated "@end" states.
            List<string> visualStatesInfo = new List<string>();
            foreach (SimpleVisualStateData state in visualStates)
            {
                visualStatesInfo.Add(state.Name);
            }
            return visualStatesInfo.ToArray();
        }
    }
}
