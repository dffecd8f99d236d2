// Stand-in for the Unity engine: the legacy Animation component (a list of clip states advanced over frames) and PlayMode.

using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum PlayMode
    {
        StopSameLayer = 0,
        StopAll = 4
    }

    /// <summary>
    /// Legacy animation holder. It keeps named <see cref="AnimationState"/>s, one per added clip;
    /// playing states advance their time by deltaTime * speed every frame, sending the events of
    /// their clips that they pass. There is no skeleton: Sample poses nothing.
    /// </summary>
    public class Animation : Behaviour, IEnumerable
    {
        private const float DefaultFadeLength = 0.3f;

        private readonly List<AnimationState> _states = new List<AnimationState>();
        private AnimationClip _clip;
        private bool _playAutomatically = true;
        private WrapMode _wrapMode = WrapMode.Default;

        // Set by any call that starts, stops or samples; playAutomatically only acts when nothing
        // did so before the first frame.
        private bool _touched;
        private bool _started;

        public Animation()
        {
        }

        /// <summary>
        /// The default clip, played by Play() without a name.
        /// </summary>
        public AnimationClip clip
        {
            get { return _clip; }
            set { _clip = value; }
        }

        /// <summary>
        /// When true, the default clip starts on the first frame unless a script played or stopped
        /// something first.
        /// </summary>
        public bool playAutomatically
        {
            get { return _playAutomatically; }
            set { _playAutomatically = value; }
        }

        /// <summary>
        /// Wrap mode used by states whose own wrap mode (and whose clip's) is Default. Setting it
        /// also sets it on every state, as in the engine.
        /// </summary>
        public WrapMode wrapMode
        {
            get { return _wrapMode; }
            set
            {
                _wrapMode = value;
                foreach (AnimationState state in _states)
                {
                    state.wrapMode = value;
                }
            }
        }

        /// <summary>
        /// True while any state plays.
        /// </summary>
        public bool isPlaying
        {
            get
            {
                foreach (AnimationState state in _states)
                {
                    if (state.enabled)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// The state with that name, or null.
        /// </summary>
        public AnimationState this[string name]
        {
            get { return Find(name); }
        }

        /// <summary>
        /// The clips as the engine serializes them ("m_Animations" among a prefab component's
        /// fields): each is added under its own name.
        /// </summary>
        private AnimationClip[] m_Animations
        {
            get
            {
                var clips = new List<AnimationClip>();
                foreach (AnimationState state in _states)
                {
                    clips.Add(state.clip);
                }
                return clips.ToArray();
            }
            set
            {
                foreach (AnimationClip clip in value ?? new AnimationClip[0])
                {
                    if ((object)clip != null)
                    {
                        AddClip(clip, clip.name);
                    }
                }
            }
        }

        public void AddClip(AnimationClip clip, string newName)
        {
            if ((object)clip == null || newName == null)
            {
                return;
            }

            AnimationState state = new AnimationState(this, clip, newName);
            int index = IndexOf(newName);
            if (index >= 0)
            {
                // Same name: the new clip replaces the old state in place.
                _states[index].Valid = false;
                _states[index] = state;
            }
            else
            {
                _states.Add(state);
            }
        }

        public void RemoveClip(string clipName)
        {
            int index = IndexOf(clipName);
            if (index >= 0)
            {
                _states[index].Valid = false;
                _states.RemoveAt(index);
            }
        }

        /// <summary>
        /// Removes every state that uses this clip.
        /// </summary>
        public void RemoveClip(AnimationClip clip)
        {
            for (int i = _states.Count - 1; i >= 0; i--)
            {
                if ((object)_states[i].clip == (object)clip)
                {
                    _states[i].Valid = false;
                    _states.RemoveAt(i);
                }
            }
        }

        public AnimationClip GetClip(string name)
        {
            AnimationState state = Find(name);
            return state != null ? state.clip : null;
        }

        public int GetClipCount()
        {
            return _states.Count;
        }

        /// <summary>
        /// Plays the default clip.
        /// </summary>
        public bool Play()
        {
            if ((object)_clip == null)
            {
                return false;
            }
            if (Find(_clip.name) == null)
            {
                AddClip(_clip, _clip.name);
            }
            return Play(_clip.name);
        }

        /// <summary>
        /// Plays the named state at full weight and stops the others. A state that already plays is
        /// not rewound. Returns false for an unknown name.
        /// </summary>
        public bool Play(string animation, PlayMode mode = PlayMode.StopSameLayer)
        {
            _touched = true;
            AnimationState target = Find(animation);
            if (target == null)
            {
                return false;
            }

            foreach (AnimationState state in _states)
            {
                if (state != target && state.enabled)
                {
                    // One layer only in the stand-in, so both modes stop every other state.
                    state.StopAndRewind();
                }
            }

            target.Fading = false;
            target.enabled = true;
            target.weight = 1f;
            return true;
        }

        /// <summary>
        /// Fades the named state in over fadeLength seconds and the others out; states that faded
        /// out stop.
        /// </summary>
        public void CrossFade(string animation, float fadeLength = DefaultFadeLength, PlayMode mode = PlayMode.StopSameLayer)
        {
            _touched = true;
            AnimationState target = Find(animation);
            if (target == null)
            {
                return;
            }
            if (fadeLength <= 0f)
            {
                Play(animation, mode);
                return;
            }

            float fadeSpeed = 1f / fadeLength;
            foreach (AnimationState state in _states)
            {
                if (state != target && state.enabled)
                {
                    state.Fading = true;
                    state.FadeTarget = 0f;
                    state.FadeSpeed = fadeSpeed;
                }
            }

            if (!target.enabled)
            {
                target.time = 0f;
                target.weight = 0f;
                target.enabled = true;
            }
            target.Fading = true;
            target.FadeTarget = 1f;
            target.FadeSpeed = fadeSpeed;
        }

        /// <summary>
        /// Stops every state and rewinds it.
        /// </summary>
        public void Stop()
        {
            _touched = true;
            foreach (AnimationState state in _states)
            {
                state.StopAndRewind();
            }
        }

        public void Stop(string name)
        {
            _touched = true;
            AnimationState state = Find(name);
            if (state != null)
            {
                state.StopAndRewind();
            }
        }

        /// <summary>
        /// Would pose the object at the current state times; there is no skeleton in the stand-in.
        /// </summary>
        public void Sample()
        {
            _touched = true;
        }

        public bool IsPlaying(string name)
        {
            AnimationState state = Find(name);
            return state != null && state.enabled;
        }

        /// <summary>
        /// Enumerates the states (a snapshot, so the list may change while enumerating).
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return new List<AnimationState>(_states).GetEnumerator();
        }

        internal override void EngineFrame(float deltaTime)
        {
            if (!_started)
            {
                _started = true;
                if (_playAutomatically && !_touched && (object)_clip != null)
                {
                    Play();
                }
            }

            foreach (AnimationState state in new List<AnimationState>(_states))
            {
                if (!state.enabled)
                {
                    continue;
                }

                float before = state.time;
                state.Advance(deltaTime);
                SendEvents(state, before);

                if (state.Fading)
                {
                    float step = state.FadeSpeed * deltaTime;
                    if (state.weight < state.FadeTarget)
                    {
                        state.weight = System.Math.Min(state.FadeTarget, state.weight + step);
                    }
                    else
                    {
                        state.weight = System.Math.Max(state.FadeTarget, state.weight - step);
                    }

                    if (state.weight == state.FadeTarget)
                    {
                        state.Fading = false;
                        if (state.FadeTarget <= 0f)
                        {
                            state.StopAndRewind();
                        }
                    }
                }
            }
        }

        // The events of the state's clip that its advance passed, on to the clip's end when it
        // ended or wrapped (and from the start after a wrap).
        private void SendEvents(AnimationState state, float before)
        {
            AnimationClip clip = state.clip;
            float after = state.time;
            if ((object)clip == null || state.speed < 0f || (state.enabled && after == before))
            {
                return;
            }
            bool wrapped = state.enabled && after < before;
            bool ended = !state.enabled || after >= state.length;
            clip.SendEvents(gameObject, before, wrapped || ended ? float.PositiveInfinity : after);
            if (wrapped)
            {
                clip.SendEvents(gameObject, 0f, after);
            }
        }

        private AnimationState Find(string name)
        {
            int index = IndexOf(name);
            return index >= 0 ? _states[index] : null;
        }

        private int IndexOf(string name)
        {
            if (name == null)
            {
                return -1;
            }
            for (int i = 0; i < _states.Count; i++)
            {
                if (_states[i].name == name)
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
