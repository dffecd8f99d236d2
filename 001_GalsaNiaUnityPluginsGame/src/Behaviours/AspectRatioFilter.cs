/*
 * Inspector flags that mark which of four aspect ratios an object supports. IsSupported maps a key
 * such as "16_9" to its flag.
 */
using UnityEngine;
using GalsaNia.UnityPlugins.Game.Util;

namespace GalsaNia.UnityPlugins.Game.Behaviours
{
    [AddComponentMenu("GalsaNia/AspectRatio Filter")]
    public class AspectRatioFilter : MonoBehaviour
    {
        public bool AR_16_10 = true;

        public bool AR_16_9 = true;

        public bool AR_4_3 = true;

        public bool AR_5_4 = true;

        /// <summary>
        /// All flags default to true. "16_9" with AR_16_9 off returns false, and an unknown key
        /// such as "21_9" always returns false.
        /// </summary>
        public bool IsSupported(string aspectRatio)
        {
            if (aspectRatio == "5_4" && this.AR_5_4)
            {
                return true;
            }

            if (aspectRatio == "4_3" && this.AR_4_3)
            {
                return true;
            }

            if (aspectRatio == "16_9" && this.AR_16_9)
            {
                return true;
            }

            if (aspectRatio == "16_10" && this.AR_16_10)
            {
                return true;
            }

            return false;
        }
    }
}
