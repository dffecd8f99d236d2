using UnityEngine;
using GalsaNia.UnityPlugins.Game.Behaviours;

namespace GalsaNia.UnityPlugins.Game.Behaviours
{
    /**
     * According to the earlier system, the TriggerSpawnPoint has to be used by the outside modules
     * in order to teleport the character from shot to shot.
     * 
     * Especially fixed playhead in this case.
     */
    [AddComponentMenu("GalsaNia/SpawnPoints/Trigger SpawnPoint")]
    public class TriggerSpawnPoint : AbstractSpawnPoint
    {
        /// <summary>
        /// Object that, per the class comment, outside modules use to move the character between
        /// shots.
        /// </summary>
        public GameObject Trigger;
    }
}
