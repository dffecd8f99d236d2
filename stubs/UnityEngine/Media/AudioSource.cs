// Stand-in for the Unity engine: AudioSource, a player that keeps its settings and advances its play time over frames (no sound).

namespace UnityEngine
{
    /// <summary>
    /// Audio holder: it keeps clip, volume, pitch, pan and the other settings; while playing its
    /// time advances by deltaTime * pitch every frame and it stops at the clip's end unless it
    /// loops. No sound is made; GetOutputData reads silence.
    /// </summary>
    public class AudioSource : Behaviour
    {
        // Unity 4 counts Play's delay in samples at this rate.
        private const float DelaySampleRate = 44100f;

        private AudioClip _clip;
        private float _volume = 1f;
        private float _pitch = 1f;
        private float _pan;
        private float _panLevel = 1f;
        private bool _loop;
        private bool _mute;
        private bool _playOnAwake = true;
        private int _priority = 128;
        private float _time;
        private bool _playing;
        private bool _paused;
        private float _delay;

        public AudioSource()
        {
        }

        public AudioClip clip
        {
            get { return _clip; }
            set
            {
                if ((object)_clip != (object)value)
                {
                    // A new clip starts from its beginning; the engine stops a playing source.
                    _playing = false;
                    _paused = false;
                    _time = 0f;
                }
                _clip = value;
            }
        }

        /// <summary>
        /// 0..1.
        /// </summary>
        public float volume
        {
            get { return _volume; }
            set { _volume = value < 0f ? 0f : (value > 1f ? 1f : value); }
        }

        public float pitch
        {
            get { return _pitch; }
            set { _pitch = value; }
        }

        /// <summary>
        /// -1 (left) .. 1 (right).
        /// </summary>
        public float pan
        {
            get { return _pan; }
            set { _pan = value < -1f ? -1f : (value > 1f ? 1f : value); }
        }

        /// <summary>
        /// 0 (2D) .. 1 (3D).
        /// </summary>
        public float panLevel
        {
            get { return _panLevel; }
            set { _panLevel = value < 0f ? 0f : (value > 1f ? 1f : value); }
        }

        public bool loop
        {
            get { return _loop; }
            set { _loop = value; }
        }

        public bool mute
        {
            get { return _mute; }
            set { _mute = value; }
        }

        /// <summary>
        /// Kept only: the stand-in does not start sources by itself.
        /// </summary>
        public bool playOnAwake
        {
            get { return _playOnAwake; }
            set { _playOnAwake = value; }
        }

        /// <summary>
        /// 0 (highest) .. 256.
        /// </summary>
        public int priority
        {
            get { return _priority; }
            set { _priority = value < 0 ? 0 : (value > 256 ? 256 : value); }
        }

        /// <summary>
        /// Play position in seconds.
        /// </summary>
        public float time
        {
            get { return _time; }
            set { _time = value < 0f ? 0f : value; }
        }

        /// <summary>
        /// True from Play until Stop, Pause or the clip's end (also during Play's delay).
        /// </summary>
        public bool isPlaying
        {
            get { return _playing && !_paused; }
        }

        /// <summary>
        /// Plays the clip after delay samples (at 44.1 kHz). A paused source resumes where it
        /// paused; without a clip nothing happens.
        /// </summary>
        public void Play(ulong delay = 0)
        {
            if ((object)_clip == null)
            {
                return;
            }
            if (_paused)
            {
                _paused = false;
            }
            else
            {
                _time = 0f;
            }
            _playing = true;
            _delay = delay / DelaySampleRate;
        }

        public void Pause()
        {
            if (_playing)
            {
                _paused = true;
            }
        }

        /// <summary>
        /// Stops and rewinds.
        /// </summary>
        public void Stop()
        {
            _playing = false;
            _paused = false;
            _delay = 0f;
            _time = 0f;
        }

        /// <summary>
        /// Fills the buffer with silence.
        /// </summary>
        public void GetOutputData(float[] samples, int channel)
        {
            if (samples != null)
            {
                System.Array.Clear(samples, 0, samples.Length);
            }
        }

        internal override void EngineFrame(float deltaTime)
        {
            if (!_playing || _paused)
            {
                return;
            }
            if ((object)_clip == null)
            {
                Stop();
                return;
            }

            if (_delay > 0f)
            {
                _delay -= deltaTime;
                if (_delay > 0f)
                {
                    return;
                }
                deltaTime = -_delay;
                _delay = 0f;
            }

            float length = _clip.length;
            _time += deltaTime * _pitch;
            if (_time >= length)
            {
                if (_loop && length > 0f)
                {
                    _time %= length;
                }
                else
                {
                    Stop();
                }
            }
            else if (_time < 0f)
            {
                // Negative pitch plays backwards.
                if (_loop && length > 0f)
                {
                    _time = length + (_time % length);
                }
                else
                {
                    Stop();
                }
            }
        }
    }
}
