using UnityEngine;
using GalsaNia.UnityPlugins.Game.SceneObjects;


namespace GalsaNia.UnityPlugins.Game.Behaviours
{
    /*
     * AbstractSpawnPoint is the base class for various implementations
     * of spawnpoints.
     */
    public abstract class AbstractSpawnPoint : MonoBehaviour, ISpawnPoint
    {

        public GameObject WalkTarget;

        // methods to implement the ISpawnPoint interface
        public Vector3 Position { get { return transform.position; } }
        public Quaternion Rotation { get { return transform.rotation; } }
        /// <summary>
        /// Null when no walk target is set, which means there is no walk-in after spawning.
        /// </summary>
        public Vector3? Target { get { if (WalkTarget == null) return null; else return WalkTarget.transform.position; } }
    }
}
