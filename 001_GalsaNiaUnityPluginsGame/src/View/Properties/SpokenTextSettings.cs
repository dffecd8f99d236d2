/*
 * Asset with a spoken-text font size of 24 and an offset of 0.3.
 */
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.View.Properties
{
    public class SpokenTextSettings : ScriptableObject
    {
        public int FontSize = 24;
        public float Offset = 0.3f;
    }
}
