/*
 * A serializable record of character, chapter and location names, with no logic.
 */
using System;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours.AutoAnimation
{
    [Serializable]
    public class AutoAnimationResourceInfo { 
        public string character;
        public string chapter;
        public string location;
    }
}
