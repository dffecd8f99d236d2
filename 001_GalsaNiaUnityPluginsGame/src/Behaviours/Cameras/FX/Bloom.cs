/*
 * Bloom image effect. It first renders the source through a filter shader into a quarter-size
 * temporary texture. It then blends that texture back over the source with a second shader, using
 * an intensity corrected for the filter colour. Init must run before rendering, because it creates
 * both materials and sets kernelSize to 2 and intensity to 10.
 */
using System;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Cameras.FX {
    
    // Bloom

    internal class Bloom : ImageEffectImplementation {
        private Material         materialBloom;
        private Material         materialBloomAdd;

        private enum Passes {
            OneTap  = 0,
            MultiTap= 1,
        } ;

        public Color                  filter;
        public float                  kernelSize;
        public float                  intensity;
        public bool                   debug;

        public Bloom() : base(true) { }

        public override void Init() {
            base.Init();
            kernelSize   = 2f;
            intensity    = 10f;

            var                     bloomShader = FindAndCheckShader("KAFX/Bloom");
            if (bloomShader) {
                materialBloom = CreateMaterial(bloomShader, materialBloom);
            }
            var                     bloomAddShader = FindAndCheckShader("KAFX/BloomAdd");
            if (bloomAddShader) {
                materialBloomAdd = CreateMaterial(bloomAddShader, materialBloomAdd);
            }
        }

        public override void OnRenderImage(RenderTexture source, RenderTexture destination, QualityManager.QualityLevel quality, Camera cam) {
            materialBloom.SetColor("_Filter",   filter);
            materialBloom.SetFloat("_KernelSize",kernelSize);

            // Blit down
            var tmp                 = RenderTexture.GetTemporary(source.width/4,source.height/4,0,RenderTextureFormat.Default);
            tmp.name = "bloom quarterRez";

            // Any positive kernel size selects the multi-tap pass, so after Init it is used by
            // default. The same pass index is applied to both blits.
            var                     passIdx = kernelSize > 0 ? Passes.MultiTap : Passes.OneTap;

            Graphics.Blit(source, tmp, materialBloom, (int) passIdx );

            // Rescales intensity by the filter's darkness and alpha. For a black filter with alpha
            // 0.5, human is 1, normal is 0.5 raised to 1, giving 0.5, and an intensity of 10
            // becomes 20.
            var                     human           = 1.0f - filter.grayscale;
            var                     normal          = (float) Math.Pow(0.5*human , filter.a * 2) ;
            var                     fileIntensity   = intensity / normal;

            // In debug mode the screen scale is black, which is passed to the add shader in place
            // of white.
            materialBloomAdd.SetColor("_ScreenScale",debug ? Color.black : Color.white);
            materialBloomAdd.SetTexture("_ColorBuffer",source);
            materialBloomAdd.SetFloat("_Intensity",fileIntensity);
            materialBloomAdd.SetFloat("_Exponent",filter.a * 2);
            materialBloomAdd.SetFloat("_KernelSize",kernelSize*0.5f);

            Graphics.Blit(tmp, destination, materialBloomAdd, (int) passIdx);

            RenderTexture.ReleaseTemporary(tmp);
        }

        public override void PlayAnimation(object effectParameters, float tweenDuration, AnimationFinishedCallback callback) {
            base.PlayAnimation(effectParameters, tweenDuration, callback);
            _isEnabled = true;
        }
    }
}
