/*
 * Gives each instance a distinct random cell of a texture atlas laid out as a grid. A static pool
 * is shared by all instances and filled on the first Awake with indices 0..FrameCount-1. Awake
 * removes a random index from the pool and OnDestroy puts it back. Update reapplies the chosen
 * cell's offset and scale to the material every frame.
 */
using UnityEngine;
using System;
using System.Collections.Generic;


namespace GalsaNia.UnityPlugins.Game.Behaviours {
    [AddComponentMenu("GalsaNia/FX/RandomBackerFrames")]
    public class RandomBackerFrames : MonoBehaviour {
        private const int BaseAssetSize = 2048;
        public string texturePropertyName = "_MainTex";
        public int ReferenceSize = BaseAssetSize;
        public Rect Frame;
        public int FrameCount;
        public int CurrentFrame;

        public static List<int> OpenFrames;

        void Awake() {
            // Only the first instance to wake fills the pool, so its FrameCount sets the pool size
            // for all instances.
            if(OpenFrames == null) {
                OpenFrames = new List<int>(FrameCount);
                for(int i = 0; i < FrameCount; i++) {
                    OpenFrames.Add(i);
                }
            }

            int id = UnityEngine.Random.Range(0, OpenFrames.Count);
            CurrentFrame = OpenFrames[id];
            OpenFrames.RemoveAt(id);
            
            SetFrame(CurrentFrame);
        }

        void OnDestroy() {
            if(OpenFrames != null) {
                OpenFrames.Add(CurrentFrame);
            }
        }

        // Update is called once per frame
        void Update() {
            if (this.renderer == null) {
                return;
            }

            SetFrame(CurrentFrame);
        }

        private void SetFrame(int CurrentFrame) {
            int texWidth = ReferenceSize;
            int texHeight = ReferenceSize;

            // Example with ReferenceSize 2048, a Frame of 512 by 256 at 0,0 and frame 5: 4 cells
            // per row, so column 1 and row 1. That gives an offset of (0.25, 0.75) and a scale of
            // (0.25, 0.125). The y offset is flipped because rows count down from the top.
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
}
