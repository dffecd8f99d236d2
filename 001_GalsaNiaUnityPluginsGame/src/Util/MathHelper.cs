/*
 * Relative closeness test: with b = 10 and tolerance 0.1, a must lie strictly between 9 and 11.
 */
using UnityEngine;
namespace GalsaNia.UnityPlugins.Game.Util
{
    public static class MathHelper
    {
        public static bool Alomost(float a, float b, float tolerance)
        {
            return a > b - b * tolerance && a < b + b * tolerance ;
        }
    }

}
