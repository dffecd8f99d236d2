using GalsaNia.UnityPlugins.Game.SceneObjects;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours
{
    /**
     * off position - to be used for characters that are not parented to any shot
     * which causes them being activated. this can be useful for partner characters ...
     */
    [AddComponentMenu("GalsaNia/SpawnPoints/Character OffPosition")]
    public class CharacterOffPosition : AbstractSpawnPoint
    {
        public string Character;

        /// <summary>
        /// Defaults to 1 for characters placed here without a shot parent.
        /// </summary>
        public int navigationLayer = 1;
    }
}
