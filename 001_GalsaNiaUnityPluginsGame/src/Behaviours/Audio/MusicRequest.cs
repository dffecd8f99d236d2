/*
 * Holds inspector-set settings for requesting music by id: play mode, fade time, volume, priority
 * and a delay range. It has no behaviour of its own.
 */
using GalsaNia.UnityPlugins.Game.Audio;
using GalsaNia.UnityPlugins.Game.Util;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Audio
{
    [AddComponentMenu("GalsaNia/Audio/Music Request")]
    public class MusicRequest : MonoBehaviour
    {
        public string musicId;
        public MusicItem.MusicPlayMode playMode;
        public float fadeTime = 1.0f;
        public float volume = 1.0f;
        public int priority = 50;
        public float minDelay = 60;
        public float maxDelay = 360;
    }
}
