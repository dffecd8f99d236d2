/*
 * Scrolls a texture on the renderer's material at movementU and movementV units per second. The
 * offset keeps accumulating, so a movementU of 0.5 gives an offset of 1 after two seconds.
 */
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours {
    public class UVAnimation : MonoBehaviour {
        private Vector2 offset = new Vector2(0, 0);
        public string texturePropertyName;
        public float movementU;
        public float movementV;

        void Update() {
            if (this.renderer == null) {
                return;
            }

            this.offset.x += this.movementU * Time.deltaTime;
            this.offset.y += this.movementV * Time.deltaTime;
            this.renderer.material.SetTextureOffset(this.texturePropertyName, this.offset);
        }
    }
}
