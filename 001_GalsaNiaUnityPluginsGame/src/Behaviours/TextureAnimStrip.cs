/*
 * Plays a flipbook from a single column of a texture atlas, stepping down one cell every
 * frameDuration seconds and wrapping after FrameCount cells. Update rewrites the material's
 * texture offset and scale each frame.
 */
using UnityEngine;


namespace GalsaNia.UnityPlugins.Game.Behaviours {
    [AddComponentMenu("GalsaNia/FX/AnimStrip")]
    public class TextureAnimStrip : MonoBehaviour {
        private const int BaseAssetSize = 2048;
        public string texturePropertyName = "_MainTex";
        public int ReferenceSize = BaseAssetSize;
        public Rect Frame;
        public int FrameCount = 1;
        public int CurrentFrame;
        public float frameDuration = 0.1f;

        public float _timer = 0f;

        void Update() {
            if (this.renderer == null) {
                return;
            }

            _timer += Time.deltaTime;
            // At most one step per Update: with frameDuration 0.1 and a 0.25 s frame the timer
            // drops to 0.15, and the next Update steps again. FrameCount must not be 0.
            if (_timer > frameDuration) {
                CurrentFrame = (CurrentFrame + 1) % FrameCount;
                _timer -= frameDuration;
            }

            SetFrame(CurrentFrame);
        }

        private void SetFrame(int CurrentFrame) {
            int texWidth = ReferenceSize;
            int texHeight = ReferenceSize;

            Vector2 offset = Vector2.zero;
            offset.x = Frame.x / texWidth;
            offset.y = 1 - (Frame.y + (1 + CurrentFrame) * Frame.height) / texHeight;
            this.renderer.material.SetTextureOffset(texturePropertyName, offset);

            Vector2 scale;
            scale.x = Frame.width / texWidth;
            scale.y = Frame.height / texHeight;
            this.renderer.material.SetTextureScale(texturePropertyName, scale);
        }
    }
}
