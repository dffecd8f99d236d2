/*
 * Holds two animation names, FromAnimation and ToAnimation, set per object.
 */
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Identifiers {
    public class PortalAimationIdentifier : MonoBehaviour {

        public string FromAnimation;
        public string ToAnimation;
    }
}
