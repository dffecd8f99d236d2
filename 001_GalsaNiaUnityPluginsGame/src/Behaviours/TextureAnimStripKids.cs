/*
 * Plays a flipbook from a grid texture atlas as a list of frame ranges. Every frameDuration
 * seconds ProgressFrame advances CurrentFrame. After passing the current range's Stop it jumps to
 * the next range's Start, wrapping to the first range after the last. SetFrame maps the frame
 * index to a grid cell.
 */
using UnityEngine;
using System;
using System.Collections.Generic;


namespace GalsaNia.UnityPlugins.Game.Behaviours {
    [AddComponentMenu("GalsaNia/FX/AnimStripKids")]
    public class TextureAnimStripKids : MonoBehaviour {
        private const int BaseAssetSize = 2048;
        public string texturePropertyName = "_MainTex";
        public int ReferenceSize = BaseAssetSize;
        public Rect Frame;
        public int CurrentFrame;
        public float frameDuration = 0.1f;

        public float _timer = 0f;

        public List<FrameSeq> Movie;

        public int FrameSeqIndex;

        void Update() {
            if (this.renderer == null) {
                return;
            }

            _timer += Time.deltaTime;
            if (_timer > frameDuration) {
                ProgressFrame();                
                _timer -= frameDuration;
            }

            SetFrame(CurrentFrame);
        }

        private void ProgressFrame() {
            FrameSeq currentSeq = Movie[FrameSeqIndex];

            // Stop is inclusive: with ranges 0..3 and 8..9 the frames shown are 0, 1, 2, 3, 8, 9,
            // 0 and so on. Playback begins at whatever CurrentFrame holds, not at the first
            // range's Start.
            if(++CurrentFrame > currentSeq.Stop) {
                FrameSeqIndex = ++FrameSeqIndex % Movie.Count;
                currentSeq = Movie[FrameSeqIndex];
                CurrentFrame = currentSeq.Start;
            }
        }

        private void SetFrame(int CurrentFrame) {
            int texWidth = ReferenceSize;
            int texHeight = ReferenceSize;

            // Cells are counted row by row from the top-left of Frame, as many per row as fit
            // across ReferenceSize.
            int framesPerLine = (int)(ReferenceSize / Frame.width);
            int currentIndexX = CurrentFrame % framesPerLine;
            int currentIndexY = CurrentFrame / framesPerLine;

            Vector2 offset = Vector2.zero;
            offset.x = (Frame.x + currentIndexX * Frame.width) / texWidth;
            offset.y = 1 - (Frame.y + (1 + currentIndexY) * Frame.height) / texHeight;
            this.renderer.material.SetTextureOffset(texturePropertyName, offset);

            Vector2 scale;
            scale.x = Frame.width / texWidth;
            scale.y = Frame.height / texHeight;
            this.renderer.material.SetTextureScale(texturePropertyName, scale);
        }
    }

    /// <summary>
    /// One range of atlas frames, from Start to Stop inclusive.
    /// </summary>
    [Serializable]
    public class FrameSeq {
        public int Start;
        public int Stop = 10;
    }
}
