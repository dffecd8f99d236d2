/*
 * Collects a volume per pair of sound file and target in a static table while the static enabled
 * flag is on. GetVolume returns the stored volume for a known pair; otherwise it stores the passed
 * volume and returns it. When the flag is off, the passed volume is returned and nothing is
 * stored.
 */
using System.Collections.Generic;

namespace GalsaNia.UnityPlugins.Game.Audio
{
    public class SfxInfo
    {
        public static bool enabled = false;
        private static Dictionary<SfxInfo, float> infos = new Dictionary<SfxInfo, float>();
        public string Filename;
        public string Target;
        public SfxInfo(string filename, string target)
        {
            Filename = filename;
            Target = target;
        }

        /// <summary>
        /// Key identity depends only on the hash of Filename and Target joined together, and Equals
        /// compares those hashes.
        /// </summary>
        public override int GetHashCode()
        {
            return (Filename + Target).GetHashCode();
        }

        public override bool Equals(object obj)
        {
            return obj.GetHashCode() == this.GetHashCode();
        }

        public static Dictionary<SfxInfo, float> Infos
        {
            get
            {
                return infos;
            }
        }

        public static float GetVolume(string filename, string target, float volume)
        {
            if (enabled)
            {
                var info = new SfxInfo(filename, target);
                // The first call for a pair fixes its volume. GetVolume("a", "b", 0.5) followed by
                // GetVolume("a", "b", 0.8) returns 0.5 both times.
                if (infos.ContainsKey(info))
                {
                    return infos[info];
                }
                else
                {
                    infos.Add(info, volume);
                }
            }
            return volume;
        }
    }
}
