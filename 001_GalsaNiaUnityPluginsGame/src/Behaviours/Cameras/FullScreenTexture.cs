/*
 * Overlays a texture on the camera image through a custom shader, together with a blurred
 * background texture and an adjustable intensity.
 */
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Cameras {

    internal class FullScreenTexture : MonoBehaviour {
        public Texture  _texture;
        public float    _intensity  = 1f;
        public Shader   _shader;

        private Material _material;

        public void SetTexture(Texture texture, Texture blurred) {
            // A null texture is ignored and any earlier material stays in use. Each accepted call
            // creates a new material from _shader and turns on the camera's depth texture.
            if (texture == null) {
                return;
            }
            _texture            = texture;
            _material           = new Material(_shader);
            _material.SetTexture("_Overlay",texture);
            _material.SetTexture("_Background",blurred);
            camera.depthTextureMode = DepthTextureMode.Depth;
        }

        void OnRenderImage (RenderTexture source, RenderTexture destination) {
            // Until SetTexture has succeeded there is no material, so the blit is skipped.
            if (_material == null) {
                return;
            }
            // Intensity is pushed every frame, so changes to _intensity take effect at once.
            _material.SetFloat("_Intensity",_intensity);
            Graphics.Blit (source, destination, _material);
        }
    }
}
