// Stand-in for the Unity engine: AnimationState, one clip entry of a legacy Animation component.

namespace UnityEngine
{
    /// <summary>
    /// Playback state of one clip on an <see cref="Animation"/>: time, speed, weight and whether it
    /// plays (enabled). The owning Animation advances the time every frame while it is enabled.
    /// </summary>
    public sealed class AnimationState
    {
        private readonly Animation _owner;
        private readonly string _name;
        private readonly AnimationClip _clip;
        private float _time;
        private float _speed = 1f;
        private float _weight;
        private bool _enabled;
        private WrapMode _wrapMode = WrapMode.Default;

        // Cross-fade bookkeeping, driven by Animation.CrossFade and Animation.EngineFrame.
        internal bool Fading;
        internal float FadeTarget;
        internal float FadeSpeed;

        // False once the state has been removed from its Animation.
        internal bool Valid = true;

        internal AnimationState(Animation owner, AnimationClip clip, string name)
        {
            _owner = owner;
            _clip = clip;
            _name = name;
        }

        public string name
        {
            get { return _name; }
        }

        public AnimationClip clip
        {
            get { return _clip; }
        }

        /// <summary>
        /// Length of the clip in seconds (0 when the clip is missing).
        /// </summary>
        public float length
        {
            get { return (object)_clip != null ? _clip.length : 0f; }
        }

        public float time
        {
            get { return _time; }
            set { _time = value; }
        }

        /// <summary>
        /// time / length. A zero-length clip reads 1 once it has reached its end, else 0.
        /// </summary>
        public float normalizedTime
        {
            get
            {
                float len = length;
                if (len > 0f)
                {
                    return _time / len;
                }
                return ReachedEnd ? 1f : 0f;
            }
            set
            {
                _time = value * length;
                ReachedEnd = value >= 1f;
            }
        }

        // Set when a zero-length clip has been played to its end (see normalizedTime).
        internal bool ReachedEnd;

        public float speed
        {
            get { return _speed; }
            set { _speed = value; }
        }

        public float weight
        {
            get { return _weight; }
            set { _weight = value; }
        }

        /// <summary>
        /// True while the state plays; the owning Animation advances only enabled states.
        /// </summary>
        public bool enabled
        {
            get { return _enabled; }
            set { _enabled = value; }
        }

        public WrapMode wrapMode
        {
            get { return _wrapMode; }
            set { _wrapMode = value; }
        }

        internal Animation Owner
        {
            get { return _owner; }
        }

        /// <summary>
        /// The wrap mode in effect: the state's own, else the clip's, else the component's, else
        /// Once.
        /// </summary>
        internal WrapMode EffectiveWrapMode
        {
            get
            {
                if (_wrapMode != WrapMode.Default)
                {
                    return _wrapMode;
                }
                if ((object)_clip != null && _clip.wrapMode != WrapMode.Default)
                {
                    return _clip.wrapMode;
                }
                if ((object)_owner != null && _owner.wrapMode != WrapMode.Default)
                {
                    return _owner.wrapMode;
                }
                return WrapMode.Once;
            }
        }

        /// <summary>
        /// Stops the state and rewinds it to the start.
        /// </summary>
        internal void StopAndRewind()
        {
            _enabled = false;
            _time = 0f;
            ReachedEnd = false;
            Fading = false;
        }

        /// <summary>
        /// Advances the time of a playing state by deltaTime * speed and applies the wrap mode:
        /// Once stops (and rewinds) at the end, Loop wraps, ClampForever stays playing at the end.
        /// </summary>
        internal void Advance(float deltaTime)
        {
            if (!_enabled)
            {
                return;
            }

            float len = length;
            _time += deltaTime * _speed;

            switch (EffectiveWrapMode)
            {
                case WrapMode.Loop:
                    if (len > 0f)
                    {
                        _time %= len;
                        if (_time < 0f)
                        {
                            _time += len;
                        }
                    }
                    else
                    {
                        _time = 0f;
                    }
                    break;

                case WrapMode.ClampForever:
                    if (_time >= len)
                    {
                        _time = len;
                        ReachedEnd = true;
                    }
                    else if (_time < 0f)
                    {
                        _time = 0f;
                    }
                    break;

                default:
                    if ((_speed >= 0f && _time >= len) || (_speed < 0f && _time <= 0f))
                    {
                        StopAndRewind();
                    }
                    break;
            }
        }

        /// <summary>
        /// Like Unity's tracked references: true while the state exists and still belongs to its
        /// Animation.
        /// </summary>
        public static implicit operator bool(AnimationState state)
        {
            return (object)state != null && state.Valid;
        }
    }
}
