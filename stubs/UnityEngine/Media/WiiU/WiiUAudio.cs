// Stand-in for the Unity engine: WiiUAudio (which speakers an AudioSource plays on) and WiiUAudioOutputDevice.

using System;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    [Flags]
    public enum WiiUAudioOutputDevice
    {
        NoOutput = 0,
        TVSpeaker = 1,
        GamepadSpeaker = 2
    }

    /// <summary>
    /// Keeps, per AudioSource, the set of output devices it plays on. A source nobody set plays
    /// on the TV and the GamePad.
    /// </summary>
    public static class WiiUAudio
    {
        private const WiiUAudioOutputDevice DefaultOutput = WiiUAudioOutputDevice.TVSpeaker | WiiUAudioOutputDevice.GamepadSpeaker;

        private sealed class Output
        {
            public WiiUAudioOutputDevice Devices = DefaultOutput;
        }

        private static readonly ConditionalWeakTable<AudioSource, Output> _outputs = new ConditionalWeakTable<AudioSource, Output>();

        /// <summary>
        /// Adds the devices to the source's outputs.
        /// </summary>
        public static void EnableOutputForAudioSource(AudioSource source, WiiUAudioOutputDevice device)
        {
            if ((object)source == null)
            {
                return;
            }
            Output output = _outputs.GetValue(source, s => new Output());
            output.Devices |= device;
        }

        /// <summary>
        /// Removes the devices from the source's outputs.
        /// </summary>
        public static void DisableOutputForAudioSource(AudioSource source, WiiUAudioOutputDevice device)
        {
            if ((object)source == null)
            {
                return;
            }
            Output output = _outputs.GetValue(source, s => new Output());
            output.Devices &= ~device;
        }

        /// <summary>
        /// Stand-in (host side): the devices the source plays on.
        /// </summary>
        public static WiiUAudioOutputDevice GetOutput(AudioSource source)
        {
            Output output;
            if ((object)source != null && _outputs.TryGetValue(source, out output))
            {
                return output.Devices;
            }
            return DefaultOutput;
        }
    }
}
