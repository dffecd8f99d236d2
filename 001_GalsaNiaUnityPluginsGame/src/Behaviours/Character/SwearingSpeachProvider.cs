/*
 * Speech provider decorator that forwards to the wrapped provider unless FakeAudioLevel is set. In
 * that case it reports talking, with a level that cycles between 0 and 1 as a sine of time since
 * level load.
 */
using GalsaNia.UnityPlugins.Game.Util;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Character
{
    public class SwearingSpeachProvider : ISpeachProvider
    {
        private ISpeachProvider _wrapped;

        public bool FakeAudioLevel = false;

        public SwearingSpeachProvider(ISpeachProvider wrapped)
        {
            _wrapped = wrapped;
        }

        public float GetCurrentAudioLevel()
        {
            if (FakeAudioLevel)
                return 0.5f*Mathf.Sin(Time.timeSinceLevelLoad) + 0.5f;

            return _wrapped.GetCurrentAudioLevel();
        }

        public bool IsTalking
        {
            get { return FakeAudioLevel || _wrapped.IsTalking; }
        }
    }
}
