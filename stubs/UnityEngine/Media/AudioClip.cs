// Stand-in for the Unity engine: AudioClip, a blank sound of a given length (no samples are kept).

namespace UnityEngine
{
    /// <summary>
    /// A sound holder: name, length, frequency and channels; the samples are silent.
    /// </summary>
    public sealed class AudioClip : Object
    {
        private float _length;
        private int _frequency = 44100;
        private int _channels = 1;

        private AudioClip()
        {
        }

        /// <summary>
        /// Stand-in (host side): makes a silent clip of the given length in seconds, e.g. for a
        /// loader that reads sounds from data, or for a test.
        /// </summary>
        public static AudioClip CreateBlank(string name, float length, int frequency = 44100, int channels = 1)
        {
            AudioClip clip = new AudioClip();
            clip.name = name;
            clip._length = length < 0f ? 0f : length;
            clip._frequency = frequency > 0 ? frequency : 44100;
            clip._channels = channels > 0 ? channels : 1;
            return clip;
        }

        /// <summary>
        /// Length in seconds.
        /// </summary>
        public float length
        {
            get { return _length; }
        }

        /// <summary>
        /// Sample rate in Hz.
        /// </summary>
        public int frequency
        {
            get { return _frequency; }
        }

        public int channels
        {
            get { return _channels; }
        }

        /// <summary>
        /// Length in samples (per channel).
        /// </summary>
        public int samples
        {
            get { return (int)System.Math.Round((double)_length * _frequency); }
        }
    }
}
