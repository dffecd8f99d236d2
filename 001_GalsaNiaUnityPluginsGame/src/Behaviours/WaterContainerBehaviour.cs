/*
 * Passes an up direction to the material's _Up vector each frame. A plain object passes its own
 * up. A water surface passes its parent's up, and its own forward is forced to point down.
 */
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours {
    public class WaterContainerBehaviour : MonoBehaviour {
        public bool isWaterSurface;

        public void Update() {
            if (isWaterSurface && this.transform.parent == null) {
                return;
            }

            if(isWaterSurface) {
                this.transform.forward = Vector3.down;
            }

            this.renderer.material.SetVector("_Up",
               isWaterSurface ? this.transform.parent.up : this.transform.up);
        }
    }
}
