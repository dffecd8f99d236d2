/*
 * Records which quality levels an object supports. IsSupported maps Low, Medium and High to their
 * own flags, lets Ultra share the high flag, and returns false for any level whose flag is off.
 */
using UnityEngine;

using GalsaNia.UnityPlugins.Game.ApplicationComponents;

namespace GalsaNia.UnityPlugins.Game.Behaviours
{
    [AddComponentMenu("GalsaNia/Quality Tag")]
    public class QualityTag : MonoBehaviour
    {
        [Tooltip("Low quality level supported?")]
        public bool low = true;

        [Tooltip("Medium quality level supported?")]
        public bool medium = true;

        [Tooltip("High or Ultra quality level supported?")]
        public bool high = true;

        /// <summary>
        /// For example, with low set to false, Low returns false; with high set to true, both High
        /// and Ultra return true.
        /// </summary>
        internal bool IsSupported(QualityManager.QualityLevel quality)
        {
            if (quality == QualityManager.QualityLevel.Low && low) 
                return true;

            if (quality == QualityManager.QualityLevel.Medium && medium) 
                return true;
            
            if (quality == QualityManager.QualityLevel.High && high) 
                return true;

            if (quality == QualityManager.QualityLevel.Ultra && high) 
                return true;
            
            // otherwise  
            return false;
        }
    }
}
