/*
 * One named animation of an auto-animation controller. It loads its clip through the owner's
 * resource manager, plays it through a playback provider, and tracks whether it has started and
 * when it may next play at random. Initialize must run before Load, Start or Update, because those
 * use the owner and player it stores. Done and Abort end a run, invoke the done callback and start
 * a cooldown, which UpdateTime counts down and MayPlayRandomly checks. AutoAnimationIdleItem fixes
 * the random-play settings for idle animations.
 */
using System;
using GalsaNia.Game.Core.Util;
using UnityEngine;
using GalsaNia.UnityPlugins.Game.Behaviours.AutoAnimation.PlaybackProvider;

namespace GalsaNia.UnityPlugins.Game.Behaviours.AutoAnimation.AnimationItems
{

    [Serializable]
    public class AutoAnimationItem
    {

        /// <summary>
        /// Identifier that FindAnimationByDbId in the config searches for.
        /// </summary>
        public int db_id;
        public string name;
        private AnimationClip _clip;
        /// <summary>
        /// Passed to the player when the animation starts unless isLocal is set, and released
        /// through the resource manager on Unload.
        /// </summary>
        public AnimationReference reference;

        // Abortable
        public bool abortable;

        // IdleRandom
        public bool randomPlay;
        public bool preload;
        public bool isLocal;

        public float playChance;
        public float waitTime;
        /// <summary>
        /// Cooldown left before random play is allowed again; set by Done or Abort and reduced by
        /// UpdateTime.
        /// </summary>
        private float _currentWaitTime;

        private bool _isLoading = false;
        private bool _isPermanent = false;
        private bool _isStarted = false;
        private bool _isUpdated = false;

        public string Name { get { return name; } }
        public AnimationClip Clip { get { return _clip; } }
        public virtual bool Abortable { get { return abortable; } }
        public virtual bool RandomPlay { get { return randomPlay; } }
        public bool Preload { get { return preload; } }
        public virtual float PlayChance { get { return playChance; } }
        public virtual float WaitTime { get { return waitTime; } }

        public bool IsLoaded { get { return _clip != null; } }
        public bool IsLoading { get { return _isLoading; } }
        /// <summary>
        /// A preloaded item counts as permanent even if SetPermanent is never called.
        /// </summary>
        public bool IsPermanent { get { return preload || _isPermanent; } }
        public bool IsStarted { get { return _isStarted; } }

        public AutoAnimationResourceInfo resourceInfo;

        #region init and fetching

        private ApplicationActionCompleteCallback _doneCallback;
        private System.Action<AutoAnimationItem> _loadCallback;
        private AbstractAutoAnimationController _owner;
        private AutoAnimationResourceInfo _resourceInfo;
        private IAnimationPlaybackProvider _player;

        public void Initialize(AbstractAutoAnimationController owner, IAnimationPlaybackProvider player)
        {
            _owner = owner;
            _player = player;
            _isStarted = false;
            _isLoading = false;
            // Combines the owner's string form with the item name; GetHashCode returns this value,
            // which stays 0 until Initialize runs.
            _hash = (owner + "#" + name).GetHashCode();
        }

        public void SetDoneCallback(ApplicationActionCompleteCallback doneCallback)
        {
            _doneCallback = doneCallback;
        }

        public void SetPermanent()
        {
            _isPermanent = true;
        }

        public bool Load()
        {
            if (!IsLoaded || !IsLoading) {
                // Synchronous load; returns true only when the resource manager hands back a clip.
                AnimationClip clip = _owner.ResourceManager.LoadAnimation(name, resourceInfo);
                if (clip != null) {
                    OnAnimationLoaded(clip);
                    return true;
                }
            }
            return false;
        }

        public bool LoadAsync(System.Action<AutoAnimationItem> onLoadComplete = null)
        {
            if (!IsLoaded && !IsLoading) {
                _isLoading = true;
                if (onLoadComplete != null) {
                    // A null argument leaves any earlier callback in place.
                    _loadCallback = onLoadComplete;
                }
                // Returns whatever the resource manager reports; OnAnimationLoaded later stores
                // the clip and clears the loading flag.
                return _owner.ResourceManager.LoadAnimationAsync(name, resourceInfo, OnAnimationLoaded);
            }
            return false;
        }

        private void OnAnimationLoaded(AnimationClip clip)
        {
            _clip = clip;
            _isLoading = false;

            if (_loadCallback != null) {
                _loadCallback.Invoke(this);
                // Cleared after the call, so each requested load notifies its callback once.
                _loadCallback = null;
            }
        }

        public void Unload()
        {
            // Only a loaded item is released. The player completes the clip first, then the clip
            // and reference go back to the resource manager and are cleared, so a later Load
            // fetches them again.
            if (IsLoaded) {
                _player.CompleteAnimation(_clip);
                if (_clip != null) {
                    _owner.ResourceManager.UnloadResource(_clip);
                }
                if (reference != null) {
                    _owner.ResourceManager.UnloadResource(reference);
                }
                _clip = null;
                reference = null;
            }
        }

        #endregion

        #region control

        public void Start(float fadeTime = 0)
        {
            // A local animation plays without its reference.
            AnimationReference r = isLocal ? null : reference;
            // A positive fade time crossfades into the clip; zero or a negative value starts it
            // directly.
            if (fadeTime > 0) {
                _player.CrossfadeAnimation(_clip, fadeTime, r);
            } else {
                _player.PlayAnimation(_clip, r);
            }
            _isStarted = true;
            // Resetting this makes the next Update report the animation as running, whatever the
            // player's time.
            _isUpdated = false;
        }

        public bool Update()
        {
            // The first call after Start always returns true, so the item is not seen as finished
            // before the player reports progress. After that it runs while normalized time is
            // below 1: 0.6 keeps it going and 1.0 ends it.
            if (!_isUpdated) {
                _isUpdated = true;
                return true;
            }
            return _player.GetNormalizedTime(_clip) < 1f;
        }

        /// <summary>
        /// True once the player reports a normalized time above 0.
        /// </summary>
        public bool IsPlaying { get { return _player.GetNormalizedTime(_clip) > 0; } }

        #endregion

        public void UpdateTime(float deltaTime)
        {
            if (_currentWaitTime > 0) {
                _currentWaitTime -= deltaTime;
            }
        }

        public void Abort()
        {
            if (_doneCallback != null) {
                Debug.LogWarning("animation '" + Name + "' aborted!");
                _doneCallback.Invoke(ApplicationActionResult.Canceled);
            }
            _currentWaitTime = waitTime;

            _isStarted = false;
        }

        public void Done()
        {
            if (_doneCallback != null) {
                _doneCallback.Invoke(ApplicationActionResult.Success);
            }
            // Reads the WaitTime property, so an idle item, whose WaitTime is 0, may play again at
            // once.
            _currentWaitTime = WaitTime;

            _isStarted = false;
        }

        // merge
        internal virtual void ApplySettings(AutoAnimationItem autoAnimationItem)
        {
            // Copies only the tuning values; name, clip, reference and load state are kept.
            abortable = autoAnimationItem.abortable;
            randomPlay = autoAnimationItem.randomPlay;
            playChance = autoAnimationItem.playChance;
            waitTime = autoAnimationItem.waitTime;
        }

        internal bool MayPlayRandomly()
        {
            // Allowed only when random play is on and the cooldown has run out; PlayChance is not
            // checked here.
            if (!RandomPlay) {
                return false;
            }
            if (_currentWaitTime > 0) {
                return false;
            }
            return true;
        }

        #region nice to have

        private int _hash;
        public override int GetHashCode()
        {
            return _hash;
        }

        #endregion

        internal float GetNormalizedTime()
        {
            return _player.GetNormalizedTime(Clip);
        }

        internal float GetTime()
        {
            return _player.GetTime(Clip);
        }

    }

    [Serializable]
    public class AutoAnimationIdleItem : AutoAnimationItem
    {

        /// <summary>
        /// Idle items always play randomly with chance 1, have no cooldown after Done and may be
        /// aborted, whatever their fields hold.
        /// </summary>
        public override bool RandomPlay { get { return true; } }
        public override float PlayChance { get { return 1f; } }
        public override float WaitTime { get { return 0f; } }
        public override bool Abortable { get { return true; } }

        internal override void ApplySettings(AutoAnimationItem item)
        {
            base.ApplySettings(item);

            if (item is AutoAnimationIdleItem) {
                var idleItem = item as AutoAnimationIdleItem;
                abortable = idleItem.abortable;
            }
        }
    }
}
