using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours
{
    /// <summary>
    /// Data only: a default enabled state and a tag string for an object.
    /// </summary>
    [AddComponentMenu("GalsaNia/Shot Tag")]
    public class ShotTag : MonoBehaviour
    {
        // Equipment state variables
        public enum DefaultState { Enabled = 0, Disabled }

        // variable for saving the state of an item (enable / disable)
        public DefaultState Default = DefaultState.Enabled;

        // std tag for an item to check if it was already found
        public string Tag = "";
    }
}
