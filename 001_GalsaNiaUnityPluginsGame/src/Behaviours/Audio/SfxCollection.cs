/*
 * An inspector list of sound clips. GetSfx returns the clip whose name matches exactly; otherwise
 * it picks at random among clips whose names start with the given text. It returns null if none
 * match. Empty entries and entries without a clip are skipped.
 */
using System;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Audio
{
    public class SfxCollection : MonoBehaviour
    {
        [Serializable]
        public class Sfx
        {
            public string Name;
            public AudioClip Clip;

            public Sfx(AudioClip clip)
            {
                // The display name is the part after the last underscore: "robo_step_01" gives
                // "01", and a name without underscores is used whole.
                string[] split = clip.name.Split('_');
                Name = split[split.Length - 1];
                Clip = clip;
            }
        }

        public Sfx[] SfxClips;

        public Sfx GetSfx(string name)
        {
            // Both searches compare the clip's own name, not the Sfx Name field.
            Sfx result = Array.Find(SfxClips, sfx => sfx != null && sfx.Clip != null && sfx.Clip.name == name);

            if (result != null)
                return result;

            var candidates = Array.FindAll(SfxClips, sfx => sfx != null && sfx.Clip != null && sfx.Clip.name.StartsWith(name));

            // The integer overload of Random.Range excludes its upper bound, so every candidate
            // index can be picked.
            if (candidates.Length > 0)
                return candidates[UnityEngine.Random.Range(0, candidates.Length)];

            return null;
        }
    }
}
