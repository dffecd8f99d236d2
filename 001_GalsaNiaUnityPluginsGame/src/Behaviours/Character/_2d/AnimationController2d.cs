/*
 * Drives a 2D character by swapping single sprites on its SpriteRenderer rather than playing
 * Animator clips. PlayAnimation finds an entry by sprite name and starts a coroutine that shows
 * that sprite for its duration. When the coroutine ends, it hands control back to either the
 * Animator or the current visual-state sprite. SetVisualState either pins a static sprite and
 * disables the Animator, or re-enables the Animator for "default". Awake must run first so that
 * the cached renderer and animator are set.
 */
using System.Collections;
using System.Collections.Generic;
using GalsaNia.Game.Core.Util;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Character._2d
{
    [RequireComponent(typeof (SpriteRenderer))]
    public class AnimationController2d : AbstractAnimationProvider
    {

        #region Private Fields

        /// <summary>
        /// Handlers added through RegisterVisualStateChangedEvent; they are invoked only when a
        /// named sprite state is applied, not for "default".
        /// </summary>
        private EventUtil<VisualStateChangedEventHandler> _visualStateChanged = new EventUtil<VisualStateChangedEventHandler>();

        #endregion
        #region Fields
        public List<AnimationItem2d> animations;
        public List<Sprite> visualStates;

        private SpriteRenderer _renderer;
        private Animator _animator;

        /// <summary>
        /// Null until SetVisualState is first called; afterwards it holds "default" or whatever
        /// name was requested, even one that matched no sprite.
        /// </summary>
        private string _currentVisualState = null;
        private string _playing;
        /// <summary>
        /// Time.time when the latest sprite started; GetTime measures elapsed time from it.
        /// </summary>
        private float _playStart;

        #endregion
        #region UnityMethods

        public void Awake()
        {
            _renderer = GetComponent<SpriteRenderer>();
            _animator = GetComponent<Animator>();
        }

        #endregion
        #region Implementation of AbstractAnimationProvider

        public override void PrepareAnimation(string name, bool playTransitionAnimation = true)
        {
        }

        public override bool CanPlayAnimation(string name)
        {
            return true;
        }

        public override void PlayAnimation(string name, bool force = false, ApplicationActionCompleteCallback onComplete = null)
        {
            // Entries are matched on their sprite's name, so with duplicate names the first entry
            // in the list wins.
            AnimationItem2d animation = animations.Find((a) => a.sprite.name == name); ;

            if (animation != null)
            {
                _playing = name;
                _playStart = Time.time;
                StartCoroutine(ShowSprite(animation.sprite, animation.duration, animation.flipped, onComplete));
            }
            else
            {
                // An unknown name reports Failed immediately and leaves the renderer as it was.
                if (onComplete != null)
                    onComplete(ApplicationActionResult.Failed);
            }
        }

        IEnumerator ShowSprite(Sprite sprite, float duration, bool flip, ApplicationActionCompleteCallback onComplete = null)
        {
            // Disabling the Animator stops it from overwriting the sprite during the wait.
            Animator animator = GetComponent<Animator>();
            if (animator != null)
            {
                animator.enabled = false;
            }

            _renderer.flipX = flip;
            _renderer.sprite = sprite;

            yield return new WaitForSeconds(duration);

            _renderer.flipX = false;

            // The Animator resumes only when no state is set or the state names no sprite in
            // visualStates (for example "default"), so a pinned sprite state survives the
            // animation.
            if (animator != null && (_currentVisualState == null || !visualStates.Exists((s) => s.name == _currentVisualState)))
            {
                animator.enabled = true;
            }

            if (_currentVisualState != null)
            {
                Sprite state = visualStates.Find((s) => s.name == _currentVisualState);
                if (state != null)
                {
                    _renderer.sprite = state;
                }
            }

            // Cleared before the callback, so IsPlaying is already false inside onComplete.
            _playing = null;

            if (onComplete != null)
                onComplete(ApplicationActionResult.Success);
        }

        public override bool IsPlaying(string name)
        {
            return _playing == name;
        }

        public override float GetTime(string name)
        {
            // For example, a sprite started at 3.0s and queried at 3.4s gives 0.4; a name that
            // isn't playing gives 0.
            return IsPlaying(name) ? Time.time - _playStart : 0;
        }

        public override void ForceTime(string name, float t)
        {
            // A sprite is shown whole for its duration; there is no frame to move to.
        }

        public override bool GetAnimationOrigin(string animationName, out Vector3 pos, out Quaternion rot)
        {
            pos = Vector3.zero;
            rot = Quaternion.identity;
            // Returns false because sprites carry no origin; the out values are just neutral
            // placeholders.
            return false;
        }

        public override bool HasAnimation(string animationName)
        {
            return animations.Exists((item) => item.sprite.name == animationName);
        }

        public override IEnumerable<string> GetAnimations()
        {
            foreach (var item in animations)
            {
                yield return item.sprite.name;
            }
        }

        public override void SetVisualState(string name, bool force = false, ApplicationActionCompleteCallback onComplete = null)
        {
            _currentVisualState = name;

            // "default" is not looked up in visualStates; it simply returns control to the
            // Animator.
            if (name == "default")
            {
                _animator.enabled = true;

                if (onComplete != null)
                    onComplete(ApplicationActionResult.Success);
            }
            else
            {

                // If no sprite matches, the name stays stored in _currentVisualState but Failed is
                // reported.
                Sprite state = visualStates.Find((s) => s.name == name);
                if (state != null)
                {
                    _animator.enabled = false;
                    _renderer.sprite = state;

                    if (onComplete != null)
                        onComplete(ApplicationActionResult.Success);

                    _visualStateChanged.Invoke(this, name);
                }
                else if (onComplete != null)
                    onComplete(ApplicationActionResult.Failed);
            }
        }

        public override string[] GetVisualStatesInfo()
        {
            var names = new List<string>();
            // "default" comes first because SetVisualState accepts it even though it is not a
            // sprite in visualStates.
            names.Add("default");
            foreach (var state in visualStates)
                names.Add(state.name);

            return names.ToArray();
        }

        public override void RegisterVisualStateChangedEvent(VisualStateChangedEventHandler handler)
        {
            _visualStateChanged += handler;
        }

        #endregion
        
    }
}
