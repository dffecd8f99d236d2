using System;
using System.Collections.Generic;
using UnityEngine;
using GalsaNia.UnityPlugins.Game.SceneChange;

namespace GalsaNia.UnityPlugins.Game.Behaviours
{
    /**
     * use this spawn point when moving from the previous scene, usually about
     * via locomotory walking
     */
    [AddComponentMenu("GalsaNia/SpawnPoints/Scene SpawnPoint")]
    public class SceneSpawnPoint : AbstractSpawnPoint
    {
        public String FromScene;
        /// <summary>
        /// Extra scene names kept in a list alongside the previous scene.
        /// </summary>
        public List<String> AdditionalScenes;
    }
}
