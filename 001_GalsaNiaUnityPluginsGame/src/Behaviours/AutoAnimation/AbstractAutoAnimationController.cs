/*
 * Drives a GameObject's animation from a merged AutoAnimationConfig of named visual states, each
 * holding animation items, with transition items that move between states. Awake merges the
 * inspector config and additionalConfigs into a private copy and binds each item of every state to
 * the subclass's playback provider. PreloadComplete then enables the component and enters
 * "default". PlayAnimation and SetVisualState fill a queue with the requested item and any
 * transition items, and Update takes from that queue, or from the current state's random
 * animations when random play is on, loading items asynchronously before starting them. Sequence
 * preloading records which items each ActionSequence loaded, so ReleaseSequence can unload those
 * no longer in use.
 */
using System.Collections;
using System.Collections.Generic;
using GalsaNia.Game.Core.Assets;
using GalsaNia.Game.Core.Util;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.Behaviours.AutoAnimation.AnimationItems;
using GalsaNia.UnityPlugins.Game.Behaviours.AutoAnimation.PlaybackProvider;
using GalsaNia.UnityPlugins.Game.DebugView;
using GalsaNia.UnityPlugins.Game.Util;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours.AutoAnimation {
    public abstract class AbstractAutoAnimationController : AbstractAnimationProvider,
        IApplicationComponentBehaviour<ResourceManager>, ISetStatusBySceneObject {
        /// <summary>
        /// Used only as a merge source: MergeConfig copies it into _config and then nulls this
        /// field, so it is null after Awake.
        /// </summary>
        public AutoAnimationConfig config; // Assigned via Editor inspector.
        /// <summary>
        /// Merged on top of the base copy in list order during Awake, then cleared, so entries
        /// added after Awake are not merged.
        /// </summary>
        public List<AutoAnimationConfig> additionalConfigs; // Assigned via Code.
        /// <summary>
        /// Runtime copy that every lookup goes through, owned and destroyed by this component. It
        /// is null when neither source was set; Awake then returns early and the component stays
        /// disabled.
        /// </summary>
        private AutoAnimationConfig _config;
        /// <summary>
        /// State used by SetVisualState when the requested one is unknown, and by
        /// CompleteCurrentAnimation when a transition's target is missing. Awake resets an empty
        /// value to "default".
        /// </summary>
        public string fallbackState = "default";

        private AutoAnimationState _currentState;
        public AutoAnimationConfig Config { get { return _config; } }

        public AutoAnimationState CurrentState {
            get { return _currentState; }

            // Raises VisualStateChanged only when the assigned value differs, so setting the same
            // state again is silent.
            private set {
                if (_currentState != value) {
                    _currentState = value;
                    RaiseVisualStateChanged(_currentState.name);
                }
            }
        }

        public AutoAnimationConfig MergedConfig {
            get {
                if (_config != null)
                    return _config;

                return null;
            }
        }

        /// <summary>
        /// Items waiting to play, in order: explicit requests and transition sequences.
        /// SetCurrentAnimation dequeues from it, and ClearPendingAnimations aborts and drains it
        /// whenever a new request replaces the plan.
        /// </summary>
        private Queue<AutoAnimationItem> _animationQueue;
        protected AutoAnimationItem _currentAnimation;
        public AutoAnimationItem CurrentAnimation { get { return _currentAnimation; } }
        /// <summary>
        /// Set when Update found nothing to play. Update then skips all playback work until
        /// PlayAnimation or SetVisualState clears it.
        /// </summary>
        private bool _noActiveAnimation;
        /// <summary>
        /// True from PrepareAnimation until the next PlayAnimation; SetCurrentAnimation passes it
        /// to the state's random-animation queries.
        /// </summary>
        private bool isAnimationPending;
        private ResourceManager _resourceManager;
        public ResourceManager ResourceManager { get { return _resourceManager; } }
        /// <summary>
        /// Set through SetStatus. While true, an idle controller picks a random item from the
        /// current state whenever the queue is empty.
        /// </summary>
        private bool _randomPlayEnabled;
        /// <summary>
        /// Fade length handed to the next item's Start. It is 0.25 after a non-forced abort and is
        /// reset to 0 once an item starts.
        /// </summary>
        private float _currentFadeTime;

        public EventUtil<VisualStateChangedEventHandler> VisualStateChanged = new EventUtil<VisualStateChangedEventHandler>();

        /// <summary>
        /// fire only if _currentAnimation initiates a new Animation.
        /// </summary>
        private bool _startedRaised = false;

        #region Animation Callsite Methods

        public AbstractAutoAnimationController() {
            _animationQueue = new Queue<AutoAnimationItem>();
        }

        public void SetComponent(ResourceManager component) {
            _resourceManager = component;
        }

        /// <summary>
        /// Only flips the flag; Update applies it on the next frame.
        /// </summary>
        public void SetStatus(bool status) {
            _randomPlayEnabled = status;
        }

        public abstract IAnimationPlaybackProvider GetAnimationPlayer();

        /// <summary>
        /// Starts disabled so that Update, which uses _config without a null check, does not run
        /// before PreloadComplete. Subclasses must create their playback provider before calling
        /// this, because each item is initialized with GetAnimationPlayer().
        /// </summary>
        public virtual void Awake() {
            enabled = false;

            MergeConfig();
            if (_config == null)
                return;

            foreach (AutoAnimationState state in _config.States) {
                foreach (AutoAnimationItem animation in state.Animations) {
                    animation.Initialize(this, GetAnimationPlayer());
                }
            }
            if (string.IsNullOrEmpty(fallbackState)) {
                fallbackState = "default";
            }
        }

        /// <summary>
        /// Destroys the private config copy and clears both event lists, so no handlers keep
        /// referring to this component.
        /// </summary>
        public void OnDestroy() {
            Debug.Log("[AAC] Destroy: " + name);

            if (_config != null) {
                Destroy(_config);
                _config = null;
            }
            config = null;
            additionalConfigs.Clear();
            AnimationStarted.Clear();
            VisualStateChanged.Clear();
        }

        /**
         * Sets the current visual state to default and enables the controller.
         */
        public void PreloadComplete() {
            // Enables only when a config exists. A config without a "default" state leaves
            // CurrentState null, so the first PlayAnimation or SetVisualState sets a state
            // directly, without a transition.
            if (Config != null) {
                enabled = true;
                if (Config.HasState("default"))
                    CurrentState = Config.GetState("default");
            }
        }

        /**
         * Merges the config and additionalConfigs into the _config for use at runtime.
         * The config and additionalConfigs should be deleted afterwards.
         */
        private void MergeConfig() {
            // The inspector config is copied first and becomes the base, and the reference check
            // below skips it if it also appears in additionalConfigs. Example: config A with
            // additionalConfigs [A, null, B] gives copy(A) merged with B.
            if (config != null) {
                _config = config.Copy();
            }
            foreach (AutoAnimationConfig config in additionalConfigs) {
                if (config == null || config == this.config) continue;

                // With no inspector config, the first non-null extra config is copied as the base,
                // and later ones merge into it.
                if (_config == null) {
                    _config = config.Copy();
                } else {
                    _config.Merge(config);
                }
            }
            // Just to save some memory
            additionalConfigs.Clear();
            config = null;
        }

        #endregion Animation Callsite Methods

        #region Animation Provider Methods

        /// <summary>
        /// Only non-local items that have a reference report an origin, sampled at reference time
        /// 0. Anything else returns false with a zero position and identity rotation.
        /// </summary>
        public override bool GetAnimationOrigin(string animationName, out Vector3 pos, out Quaternion rot) {
            if (_config.HasAnimation(animationName)) {
                AutoAnimationItem item = _config.GetAnimation(animationName);
                if (!item.isLocal && item.reference != null) {
                    pos = item.reference.GetReferencePosition(0);
                    rot = item.reference.GetReferenceRotation(0);
                    return true;
                }
            }
            pos = Vector3.zero;
            rot = Quaternion.identity;
            return false;
        }

        public AnimationClip GetAnimationClip(string name) {
            if (_config.HasAnimation(name)) {
                return _config.GetAnimation(name).Clip;
            }
            return null;
        }

        /// <summary>
        /// Names this config does not know are passed on to the base provider.
        /// </summary>
        public override bool GetAnimation(string name, out AnimationClip clip, out AnimationReference refenrece) {
            if (_config.HasAnimation(name)) {
                AutoAnimationItem item = _config.GetAnimation(name);
                clip = item.Clip;
                refenrece = item.reference;
                return true;
            }
            return base.GetAnimation(name, out clip, out refenrece);
        }

        /// <summary>
        /// Unknown names return true, leaving them to other handling. A known item is refused when
        /// the current state lacks it, when the running item cannot be aborted, or while it is not
        /// loaded. That last refusal starts one async load, so a later check can succeed.
        /// </summary>
        public override bool CanPlayAnimation(string name) {
            AutoAnimationItem item = _config.GetAnimation(name);
            if (item == null)
                return true;

            if (CurrentState != null && !CurrentState.HasAnimation(name))
                return false;

            if (_currentAnimation != null && !_currentAnimation.Abortable)
                return false;

            if (!item.IsLoaded) {
                if (!item.IsLoading)
                    item.LoadAsync();

                if (LazyAnimationMode.Instance != null)
                    LazyAnimationMode.Instance.LogAnimation(item.name, false);

                return false;
            }
            return true;
        }

        /// <summary>
        /// called to prepare the transition  from the current animation state to the state containing the given animation
        /// </summary>
        public override void PrepareAnimation(string name, bool playTransitionAnimations = true) {
            // Starts the move to the state that contains the animation now, so its transition
            // items can queue ahead of the later PlayAnimation call.
            if (playTransitionAnimations) {
                if (CurrentState != null && !CurrentState.HasAnimation(name)) {
                    SetVisualState(_config.GetStateNameContainingAnimation(name), false, null);
                }
            }
            isAnimationPending = true;
        }

        public override bool HasAnimation(string name) {
            return _config.HasAnimation(name);
        }

        public override bool IsPlaying(string name) {
            if (_currentAnimation == null)
                return false;

            return _currentAnimation.name == name;
        }

        /// <summary>
        /// Returns 0 for any name other than the running item's, including when nothing runs.
        /// </summary>
        public override float GetTime(string name) {
            if (_currentAnimation == null || _currentAnimation.name != name)
                return 0;

            return _currentAnimation.GetTime();
        }

        /// <summary>
        /// Unknown names are passed on to the base provider.
        /// </summary>
        public override bool IsLocalAnimation(string name) {
            if (_config.HasAnimation(name)) {
                return _config.GetAnimation(name).isLocal;
            }
            return base.IsLocalAnimation(name);
        }

        internal override bool IsPlayingLocalAnimation() {
            if (_currentAnimation != null) {
                return _currentAnimation.isLocal;
            }
            return base.IsPlayingLocalAnimation();
        }

        /// <summary>
        /// There are three cases. With no state yet, or with force, it jumps straight to the
        /// containing state, queues the item and aborts the running one. If the current state lacks
        /// the item, it requests a normal transition and queues the item behind the transition
        /// items. Otherwise it queues the state's own item and aborts the running one if that item
        /// is abortable.
        /// </summary>
        public override void PlayAnimation(string animationName, bool force = false, ApplicationActionCompleteCallback onComplete = null) {
            // Clearing this re-arms Update, which stopped after it found nothing to play.
            _noActiveAnimation = false;

            if (_config == null) {
                if (onComplete != null)
                    onComplete(ApplicationActionResult.Failed);

                return;
            }

            if (!_config.HasAnimation(animationName)) {
                Debug.LogWarning(string.Format("Animation '{0}' is unknown at '{1}'", animationName, name));

                if (onComplete != null)
                    onComplete(ApplicationActionResult.Failed);

                return;
            }
            // Any earlier queued plan is dropped and its items are aborted, so only the latest
            // request plays.
            ClearPendingAnimations();

            if ((CurrentState == null) || force) {
                // Forced, SetVisualState switches the state directly and clears the queue, which
                // is why the item is queued only after this call.
                SetVisualState(_config.GetStateNameContainingAnimation(animationName), force, null);

                AutoAnimationItem item = _config.GetAnimation(animationName);
                item.SetDoneCallback(onComplete);
                _animationQueue.Enqueue(item);

                AbortCurrentAnimation(force);
            } else if (!CurrentState.HasAnimation(animationName)) {
                // SetVisualState queues the transition items first, so the requested item plays
                // after them. An item queued before this call would be cleared by it.
                SetVisualState(_config.GetStateNameContainingAnimation(animationName), false, null);

                AutoAnimationItem item = _config.GetAnimation(animationName);
                item.SetDoneCallback(onComplete);
                _animationQueue.Enqueue(item);
            } else {
                AutoAnimationItem item = CurrentState.GetAnimation(animationName);
                item.SetDoneCallback(onComplete);
                _animationQueue.Enqueue(item);

                AbortCurrentAnimation(force);
            }

            // Consumes the PrepareAnimation flag. If nothing runs (first request, or the running
            // item was just aborted), the queue head starts now instead of on the next Update.
            isAnimationPending = false;
            if (_currentAnimation == null) {
                SetCurrentAnimation();
            }
        }

        /// <summary>
        /// Only the running item can be cancelled by name, and queued items stay. The next queued
        /// or random item is chosen at once.
        /// </summary>
        public override void CancelAnimation(string name) {
            if (_currentAnimation != null) {
                if (_currentAnimation.Name == name) {
                    _currentAnimation.Abort();
                    _currentAnimation = null;

                    SetCurrentAnimation();
                }
            }
        }

        #endregion Animation Provider Methods

        #region Visual State Methods

        public override string[] GetVisualStatesInfo() {
            List<string> states = new List<string>();
            foreach (AutoAnimationState state in _config.states) {
                states.Add(state.name);
            }
            return states.ToArray();
        }

        /// <summary>
        /// Resolves the target first. The same state succeeds at once, and an unknown name is
        /// replaced by fallbackState, failing if that is unknown too. It then either switches
        /// directly, when there is no state yet or force is set, or queues the config's transition
        /// sequence from the current state. With no transition found, the state switches directly
        /// and still reports success.
        /// </summary>
        public override void SetVisualState(string targetState, bool force, ApplicationActionCompleteCallback onComplete) {
            _noActiveAnimation = false;

            if (_config == null) {
                if (onComplete != null)
                    onComplete(ApplicationActionResult.Failed);

                return;
            }

            if (CurrentState != null && CurrentState.name == targetState) {
                if (onComplete != null)
                    onComplete(ApplicationActionResult.Success);

                return;
            }

            if (!_config.HasState(targetState) && !string.IsNullOrEmpty(fallbackState)) {
                Debug.Log(string.Format("VisualState '{0}' is unknown at '{1}'. Using Fallback State: '{2}'.", targetState, name, fallbackState));
                targetState = fallbackState;
            }

            if (!_config.HasState(targetState)) {
                if (targetState != "default")
                    Debug.Log(string.Format("VisualState '{0}' is unknown at '{1}'.", targetState, name));

                if (onComplete != null)
                    onComplete(ApplicationActionResult.Failed);

                return;
            }
            ClearPendingAnimations();

            if (CurrentState == null || force) {
                // Direct switch: CurrentState changes now and raises VisualStateChanged.
                this.CurrentState = _config.GetState(targetState);
                if (onComplete != null)
                    onComplete(ApplicationActionResult.Success);
            } else {
                // Example: for a two-item sequence, both items are queued and only the second
                // carries onComplete, so the callback fires when the whole sequence is done.
                // CurrentState changes when a transition item in it completes.
                AutoAnimationItem[] transitionSeq = _config.FindTransition(CurrentState.name, targetState);
                if (transitionSeq == null) {
                    Debug.LogWarning(string.Format("No Transition '{0}' -> '{1}'", CurrentState.name, targetState));

                    this.CurrentState = _config.GetState(targetState);

                    if (onComplete != null)
                        onComplete(ApplicationActionResult.Success);
                } else {
                    for (int i = 0; i < transitionSeq.Length; i++) {
                        if (i == transitionSeq.Length - 1 && onComplete != null) {
                            transitionSeq[i].SetDoneCallback(onComplete);
                        }
                        _animationQueue.Enqueue(transitionSeq[i]);
                    }
                }
            }

            // Starting the next animation here depends on random play, so a queued transition with
            // random play off is started by Update on a later frame.
            AbortCurrentAnimation(force);
            if (_currentAnimation == null && _randomPlayEnabled)
                SetCurrentAnimation();
        }

        #endregion Visual State Methods

        /// <summary>
        /// A non-abortable item keeps running unless forced. A non-forced abort sets a 0.25 fade
        /// for the next item; a forced one leaves the fade time as it is, which is 0 once an item
        /// has started.
        /// </summary>
        public void AbortCurrentAnimation(bool force) {
            if (_currentAnimation != null) {
                if (_currentAnimation.Abortable || force) {
                    _currentAnimation.Abort();
                    _currentAnimation = null;

                    if (!force)
                        _currentFadeTime = 0.25f;
                }
            }
        }

        /// <summary>
        /// Each frame this advances the config's clock, then, if idle, picks the next queued or
        /// random item. If there is none, it marks no active animation and notifies the player
        /// once. A loading item starts on the first frame it reports loaded, and a started item
        /// completes when its Update returns false.
        /// </summary>
        public void Update() {
            _config.UpdateTime(Time.deltaTime);
            if (_noActiveAnimation)
                return;

            if (_currentAnimation == null && (_randomPlayEnabled || _animationQueue.Count > 0)) {
                SetCurrentAnimation();

                if (_currentAnimation == null) {
                    SetNoActiveAnimation();
                    return;
                }
            }

            if (_currentAnimation != null) {
                // Covers items whose Start did not yet report playing; StartCurrentAnimation
                // leaves _startedRaised false for them, so the event is raised here once they
                // play.
                if (!_startedRaised && _currentAnimation.IsPlaying) {
                    RaiseAnimationStarted(_currentAnimation.name);
                    _startedRaised = true;
                }

                if (_currentAnimation.IsLoaded && !_currentAnimation.IsStarted) {
                    StartCurrentAnimation();
                }
                else if (_currentAnimation.IsLoaded && !_currentAnimation.Update()) {
                    CompleteCurrentAnimation();
                }
            }
        }

        /// <summary>
        /// The flag stops Update from repeating this call until a new request clears it.
        /// </summary>
        private void SetNoActiveAnimation() {
            _noActiveAnimation = true;
            GetAnimationPlayer().SetNoActiveAnimation();
        }

        #region Visual State Methods
        public override void RegisterVisualStateChangedEvent(VisualStateChangedEventHandler handler) {
            VisualStateChanged += handler;
        }

        protected void RaiseVisualStateChanged(string newState) {
            VisualStateChanged.Invoke(this, newState);
        }
        #endregion Visual State Methods

        #region Animation Provider Methods
        /// <summary>
        /// Takes the queue first, then a random item from the current state. An unloaded item only
        /// becomes current and starts loading, and Update starts it once loaded. LazyAnimationMode
        /// is told true only for random picks.
        /// </summary>
        private void SetCurrentAnimation() {
            if (_animationQueue.Count > 0) {
                _currentAnimation = _animationQueue.Dequeue();
                if (_currentAnimation.IsLoaded) {
                    StartCurrentAnimation();
                } else {
                    _currentAnimation.LoadAsync();
                    if (LazyAnimationMode.Instance != null)
                        LazyAnimationMode.Instance.LogAnimation(_currentAnimation.name, false);
                }
            } else if (CurrentState != null && CurrentState.HasRandomAnimation(isAnimationPending)) {
                _currentAnimation = CurrentState.GetRandomAnimation(isAnimationPending);
                if (_currentAnimation.IsLoaded) {
                    StartCurrentAnimation();
                } else {
                    _currentAnimation.LoadAsync();
                    if (LazyAnimationMode.Instance != null)
                        LazyAnimationMode.Instance.LogAnimation(_currentAnimation.name, true);
                }
            }
        }

        /// <summary>
        /// The fade time is used once and then reset, so only the first item after a non-forced
        /// abort gets the 0.25 fade.
        /// </summary>
        private void StartCurrentAnimation() {
            if (_currentAnimation != null && _currentAnimation.IsLoaded && !_currentAnimation.IsStarted) {
                _currentAnimation.Start(_currentFadeTime);

                if (_currentAnimation.IsPlaying) {
                    RaiseAnimationStarted(_currentAnimation.name);
                    _startedRaised = true;
                } else {
                    _startedRaised = false;
                }

                _currentFadeTime = 0;
            }
        }

        #endregion Animation Provider Methods

        private bool IsWithinTolerance(Vector3 pos, Quaternion rot) {
            if (Vector3.Distance(pos, gameObject.transform.position) > 0.1f)
                return false;

            if (Quaternion.Angle(rot, gameObject.transform.rotation) > 5)
                return false;

            return true;
        }

        /// <summary>
        /// A completing transition item moves CurrentState to its target, or to fallbackState if
        /// the target is unknown. The item is then marked done, cleared, and the GameObject's
        /// colliders are updated through GameObjectUtil.
        /// </summary>
        private void CompleteCurrentAnimation() {
            if (_currentAnimation is AutoAnimationTransitionItem) {
                AutoAnimationTransitionItem item = _currentAnimation as AutoAnimationTransitionItem;
                if (_config.HasState(item.targetState)) {
                    this.CurrentState = _config.GetState(item.targetState);
                } else {
                    Debug.LogWarning("The transition animation '" + item.Name + "' has an invalid target state '" + item.targetState + "'");

                    if (_config.HasState(fallbackState)) {
                        if (_config.HasState(fallbackState))
                            this.CurrentState = _config.GetState(fallbackState);
                    }
                }
            }
            _currentAnimation.Done();
            _currentAnimation = null;

            GameObjectUtil.UpdateColliders(gameObject);
        }

        private void ClearPendingAnimations() {
            while (_animationQueue.Count > 0) {
                AutoAnimationItem item = _animationQueue.Dequeue();
                item.Abort();
            }
        }

        #region Sequence Animation Loading

        /// <summary>
        /// Looks the item up in the merged config; unknown names do nothing.
        /// </summary>
        public void PreloadAnimation(ActionSequence sequence, string animationName, bool force = false) {
            if (Config != null && Config.HasAnimation(animationName)) {
                AutoAnimationItem item = Config.GetAnimation(animationName);
                if (item != null) {
                    PreloadAnimation(sequence, item, force);
                }
            }
        }

        /// <summary>
        /// Only items marked RandomPlay are preloaded for a state; unknown state names do nothing.
        /// </summary>
        public void PreloadVisualState(ActionSequence sequence, string visualStateName, bool force = false) {
            if (Config != null && Config.HasState(visualStateName)) {
                AutoAnimationState state = Config.GetState(visualStateName);
                foreach (AutoAnimationItem item in state.Animations) {
                    if (item.RandomPlay)
                        PreloadAnimation(sequence, item, force);
                }
            }
        }

        /// <summary>
        /// An item that is neither loaded nor loading is loaded, blocking when force and async
        /// otherwise, and the random items of its containing state are preloaded too. The item is
        /// then recorded under the sequence id, and when newly recorded as a transition, its target
        /// state is preloaded as well. The loading and already-recorded checks are what stop this
        /// recursion through states.
        /// </summary>
        private void PreloadAnimation(ActionSequence sequence, AutoAnimationItem item, bool force = false) {
            if (!item.IsLoaded && !item.IsLoading) {
                if (force)
                    item.Load();
                else
                    item.LoadAsync();

                string state = Config.GetStateNameContainingAnimation(item.Name);
                PreloadVisualState(sequence, state, force);
            }
            if (AddAnimationToSequence(sequence.Id, item)) {
                if (item is AutoAnimationTransitionItem)
                    PreloadVisualState(sequence, (item as AutoAnimationTransitionItem).targetState, force);
            }
        }

        /// <summary>
        /// Removes the sequence's record before checking use, so IsAnimationUsed sees only other
        /// sequences. Items still used elsewhere, and permanent ones, stay loaded. Returns true if
        /// anything was unloaded.
        /// </summary>
        public bool ReleaseSequence(ActionSequence sequence) {
            bool released = false;
            if (loadedAnimations.ContainsKey(sequence.Id)) {
                HashSet<AutoAnimationItem> animations = loadedAnimations[sequence.Id];
                loadedAnimations.Remove(sequence.Id);
                foreach (AutoAnimationItem item in animations) {
                    if (!IsAnimationUsed(item) && !item.IsPermanent) {
                        item.Unload();
                        released = true;
                    }
                }
            }
            return released;
        }

        /// <summary>
        /// Creates the set on first use and returns true only the first time an item is recorded
        /// for that sequence.
        /// </summary>
        private bool AddAnimationToSequence(string sequenceId, AutoAnimationItem item) {
            if (!loadedAnimations.ContainsKey(sequenceId)) {
                loadedAnimations.Add(sequenceId, new HashSet<AutoAnimationItem>());
            }

            if (!loadedAnimations[sequenceId].Contains(item)) {
                loadedAnimations[sequenceId].Add(item);
                return true;
            }
            return false;
        }

        private Dictionary<string, HashSet<AutoAnimationItem>> loadedAnimations = new Dictionary<string, HashSet<AutoAnimationItem>>();

        /// <summary>
        /// With no current state, nothing counts as used, not even items recorded by other
        /// sequences.
        /// </summary>
        private bool IsAnimationUsed(AutoAnimationItem item) {
            if (CurrentState == null)
                return false;

            if (_currentAnimation == item)
                return true;

            if (item.RandomPlay && CurrentState.HasAnimation(item.name))
                return true;

            foreach (HashSet<AutoAnimationItem> animations in loadedAnimations.Values) {
                if (animations.Contains(item))
                    return true;
            }
            return false;
        }

        #endregion

        public AutoAnimationItem GetAnimationItem(string name) {
            if (HasAnimation(name)) {
                return _config.GetAnimation(name);
            }
            return null;
        }

        /// <summary>
        /// Yields lazily, skipping null states and items. A name that appears in several states is
        /// yielded once per state.
        /// </summary>
        public override IEnumerable<string> GetAnimations() {
            if (_config != null) {
                foreach (AutoAnimationState state in _config.States) {
                    if (state == null) continue;

                    foreach (AutoAnimationItem item in state.Animations) {
                        if (item == null) continue;

                        yield return item.name;
                    }
                }
            }
        }
    }
}
