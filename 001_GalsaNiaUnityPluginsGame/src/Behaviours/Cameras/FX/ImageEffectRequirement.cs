/*
 * Lists the camera buffers or features an image effect needs, and merges the needs of several
 * effects into one set.
 */
using UnityEngine;
using Color = UnityEngine.Color;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Cameras.FX
{
    public class ImageEffectRequirement
    {
        public bool         Depth;
        public bool         Normal;
        public bool         HDR;
        public bool         BasicFog;

        public void Combine(ImageEffectRequirement other)
        {
            // Each flag is ORed, so once any combined effect asks for a feature it stays
            // requested.
            Depth   |= other.Depth;
            Normal  |= other.Normal;
            BasicFog|= other.BasicFog;
            HDR     |= other.HDR;
        }
    }
}
