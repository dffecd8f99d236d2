using System;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Util
{
    public class StaticEase
    {

        /// <summary>
        /// Sine ease-out from a to b as d goes from 0 to 1; e.g. a=0, b=10 and d=0.5 give about
        /// 7.07.
        /// </summary>
        public static float EaseSin(float a, float b, float d)
        {
            return a + (b - a) * (float)Math.Sin(d * 0.5 * Math.PI);
        }
    }
}
