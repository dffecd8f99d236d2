/*
 * A named set of clips. ApplySettings renames the source's GameObject, assigns one clip chosen by
 * PickClip, and returns false with a warning when the set is empty.
 */
using System;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Audio.EventSounds
{
    [Serializable]
    public class SoundAsset
    {

        public string id;
        public AudioClip[] clips;

        public bool ApplySettings(AudioSource source, AbstractGameApplication app)
        {
            source.gameObject.name = "EventSound: " + id;

            AudioClip clip = PickClip();
            if (clip != null) {
                source.clip = clip;
                return true;
            }
            Debug.LogWarning("The Sound Asset '" + id + "' has no clip!");
            return false;
        }

        protected AudioClip PickClip()
        {
            if (clips.Length == 0) {
                return null;
            }
            if (clips.Length == 1) {
                return clips[0];
            }
            // Range with int bounds excludes the upper bound, so three clips give an index of 0, 1
            // or 2.
            return clips[UnityEngine.Random.Range(0, clips.Length)];
        }
        
    }

}
