// Stand-in for the Unity engine: AnimationEvent, a call set on a clip at a time.

namespace UnityEngine
{
    /// <summary>
    /// When the playing clip passes time, functionName is sent with stringParameter to the
    /// scripts of the animated GameObject (see AnimationClip.SendEvents).
    /// </summary>
    public class AnimationEvent
    {
        public float time { get; set; }

        public string functionName { get; set; }

        public string stringParameter { get; set; }
    }
}
