/*
 * Colour grading by curves. Four AnimationCurves are baked into a lookup texture, which a
 * correction shader then samples together with saturation and exposure. The texture is built
 * lazily on the first render after Init. Later curve edits show up only after UpdateTextures or
 * UpdateParameters is called.
 */
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Cameras.FX {

    // Adjusts the colors using curves - also allows per channel color curves

    internal class ColorCurves : ImageEffectImplementation {
        public AnimationCurve lumChannel;
        public AnimationCurve redChannel;
        public AnimationCurve greenChannel;
        public AnimationCurve blueChannel;
        
        public float saturation                             = 1f;
        public float exposureAdjustment                     = 1f;
        public bool                     updateTextures      = true;

        private Material                ccMaterial;
        private Texture2D               rgbChannelTex;
        /// <summary>
        /// Set by Init so that the next OnRenderImage bakes the curves once before drawing.
        /// </summary>
        private bool                    updateTexturesPending = true;
        
        public Shader                   colorCorrectionCurvesShader;

        public ColorCurves() : base(true) { }

        public override void Init() {
            base.Init();

            updateTexturesPending       = true;
            Shader          shader      = null;
            shader = FindAndCheckShader("KAFX/ColorCorrectionCurves");

            if (shader) {
                ccMaterial = CreateMaterial(shader, ccMaterial);
            }
            // An existing lookup texture is reused when Init runs again. The final true makes it
            // linear, and clamping keeps edge lookups from wrapping.
            if (!rgbChannelTex) {
                rgbChannelTex       = new Texture2D(256,256,TextureFormat.ARGB32,false,true);
            }
            rgbChannelTex.wrapMode  = TextureWrapMode.Clamp;
        }

        // Called by camera to update the image effect
        public void UpdateParameters () {
            // All four curves must be assigned; otherwise a message is logged and the texture
            // keeps its previous contents.
            if ((redChannel != null) && (greenChannel != null) && (blueChannel != null) && (lumChannel != null)) {
                // Samples each curve at 1/255 steps and writes the clamped result to column
                // floor(z*255): row 0 is red, row 1 green, row 2 blue and row 3 luminance. For
                // example, z = 0.5 lands in column 127.
                for (float zValue = 0; zValue <= 1; zValue += 1.0f/255.0f) {
                    var lumInput        = Mathf.Clamp(lumChannel.Evaluate(zValue),0f,1f);
                    var redChannelInput = Mathf.Clamp(redChannel.Evaluate(zValue),0f,1f);
                    var greenChannelInput = Mathf.Clamp(greenChannel.Evaluate(zValue),0f,1f);
                    var blueChannelInput = Mathf.Clamp(blueChannel.Evaluate(zValue),0f,1f);
                    rgbChannelTex.SetPixel((int)Mathf.Floor(zValue*255.0f), 0, new Color(redChannelInput,redChannelInput,redChannelInput) );
                    rgbChannelTex.SetPixel((int)Mathf.Floor(zValue*255.0f), 1, new Color(greenChannelInput,greenChannelInput,greenChannelInput) );
                    rgbChannelTex.SetPixel((int)Mathf.Floor(zValue*255.0f), 2, new Color(blueChannelInput,blueChannelInput,blueChannelInput) );
                    rgbChannelTex.SetPixel((int)Mathf.Floor(zValue*255.0f), 3, new Color(lumInput,lumInput,lumInput) );
                }
                // Uploads the pixels set above to the GPU; without this, the shader would sample
                // stale data.
                rgbChannelTex.Apply ();
            }
            else {
                Debug.Log("Updating Parameters failed. Channels not yet assigned!");
            }
        }

        // Called by the editor script to update internal state
        public void UpdateTextures () {
            UpdateParameters();
        }

        public override void OnRenderImage(RenderTexture source, RenderTexture destination, QualityManager.QualityLevel quality, Camera cam) {
            // The flag is cleared after one bake, so later renders reuse the texture until it is
            // rebuilt explicitly.
            if (updateTexturesPending) {
                UpdateParameters ();
                updateTexturesPending = false;
            }

            ccMaterial.SetTexture ("_RgbTex", rgbChannelTex);
            ccMaterial.SetFloat ("_Saturation", saturation);
            ccMaterial.SetFloat ("_ExposureAdjustment", exposureAdjustment);
            Graphics.Blit (source, destination, ccMaterial);
        }
    }
}
