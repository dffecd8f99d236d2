// Stand-in for the Unity engine: AnimationClip (a named clip of a given length, no curves) and WrapMode.

namespace UnityEngine
{
    /// <summary>
    /// How a legacy animation state treats time beyond the end of its clip.
    /// </summary>
    public enum WrapMode
    {
        Default = 0,
        Once = 1,
        Loop = 2,
        ClampForever = 8
    }

    /// <summary>
    /// A clip holder: it keeps a name, a length in seconds, a frame rate and a wrap mode. It holds
    /// no curves, so sampling it poses nothing.
    /// </summary>
    public class AnimationClip : Object
    {
        private float _length;
        private float _frameRate = 30f;
        private WrapMode _wrapMode = WrapMode.Default;

        public AnimationClip()
        {
        }

        /// <summary>
        /// Stand-in (host side): makes a clip of the given length in seconds, e.g. for a loader
        /// that reads clips from data, or for a test.
        /// </summary>
        public static AnimationClip CreateBlank(string name, float length, float frameRate = 30f)
        {
            AnimationClip clip = new AnimationClip();
            clip.name = name;
            clip._length = length < 0f ? 0f : length;
            clip._frameRate = frameRate;
            return clip;
        }

        /// <summary>
        /// Length of the clip in seconds.
        /// </summary>
        public float length
        {
            get { return _length; }
        }

        public float frameRate
        {
            get { return _frameRate; }
            set { _frameRate = value; }
        }

        public WrapMode wrapMode
        {
            get { return _wrapMode; }
            set { _wrapMode = value; }
        }
    }
}
