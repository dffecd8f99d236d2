// Stand-in for the Unity engine: AnimationClip (a named clip of a given length with its events, no curves) and WrapMode.

using System.Collections.Generic;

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
    /// A clip holder: it keeps a name, a length in seconds, a frame rate, a wrap mode and its
    /// events (a clip asset gives "_length" and "events"). It holds no curves, so sampling it
    /// poses nothing.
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

        public AnimationEvent[] events { get; set; }

        /// <summary>
        /// Sends the events whose time lies in [from, to) to the scripts of the GameObject, as the
        /// engine does when the playing clip passes them (Animation and Animator call it).
        /// </summary>
        internal void SendEvents(GameObject target, float from, float to)
        {
            foreach (AnimationEvent e in events ?? new AnimationEvent[0])
            {
                if (e != null && e.time >= from && e.time < to && !string.IsNullOrEmpty(e.functionName))
                {
                    SceneRegistry.SendToScripts(new List<Component>(target.m_Components), e.functionName, false, e.stringParameter);
                }
            }
        }
    }
}
