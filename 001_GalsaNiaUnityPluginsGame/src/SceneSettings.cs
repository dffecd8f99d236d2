using UnityEngine;

namespace GalsaNia.UnityPlugins.Game
{
    /// <summary>
    /// Settings for soundManager and Sequencer with Scenes
    /// </summary>
    [AddComponentMenu("GalsaNia/SceneSettings")]
    public class SceneSettings : MonoBehaviour
    {
        /// <summary>
        /// When true, speech is muted in scenes carrying this component.
        /// </summary>
        public bool MuteSpeech = false;
    }
}
