using GalsaNia.Game.Core.Game;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours
{
    // This is used to enable/disable triggered actions. Radius given in editor field.
    public class RadiusActivationBehaviour : MonoBehaviour
    {
        [System.Serializable]
        public class ActivationPair
        {
            public Transform activator;
            public GameObject activee;
        }

        public float radius;
        public ActivationPair[] activationPairs;

        /// <summary>
        /// Every activee is set on or off each frame, so toggling one elsewhere is overwritten on
        /// the next Update.
        /// </summary>
        public void Update()
        {
            // Check if the player (or whatever is activating the behaviour)
            // is entering within the radius of the activator.
            foreach(ActivationPair pair in activationPairs)
            {
                // Measured from this object to the activator; the activator's own radius plays no
                // part.
                float distance = (pair.activator.transform.position - transform.position).magnitude;
                // Inclusive bound: at exactly radius the activee is active.
                pair.activee.SetActive(distance <= radius);
            }
        }

        public void OnDrawGizmos()
        {
            Gizmos.color = Color.cyan;
            Gizmos.DrawWireSphere(transform.position, radius);
        }
    }
}
