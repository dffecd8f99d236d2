using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours
{
    /**
     * use this spawn point when moving from shot to shot within
     * the same scene
     */
    [AddComponentMenu("GalsaNia/SpawnPoints/Shot SpawnPoint")]
    public class ShotSpawnPoint : AbstractSpawnPoint
    {
        /// <summary>
        /// Shot names that select this point for a change from FromShot to ToShot.
        /// </summary>
        public string FromShot;
        public string ToShot;
    }
}
