/*
 * Runs in edit mode as well as play mode and has an empty Start.
 */
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Util {
    [ExecuteInEditMode]
    public class SetInverseViewMatrix : MonoBehaviour {
        private int propID;

        private void Start() {
        }
    }
}
