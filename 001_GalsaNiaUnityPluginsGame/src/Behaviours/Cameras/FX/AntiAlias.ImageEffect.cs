/*
 * Full-screen FXAA anti-aliasing effect that picks its shader by platform and blits the camera
 * image through it.
 */
using System;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Cameras.FX {
    internal class AntiAlias : ImageEffectImplementation {
        public Material         materialFXAA;

        public AntiAlias() : base(false) {
            // Asks the camera setup for a depth texture while this effect is in use.
            Requirement.Depth = true;
        }

        public override void Init() {
            base.Init();
            Shader                  shader = null;

            if (IsStandalonePc()) {
                // On standalone PC this shader is used. When the console check also passes, the
                // console shader below replaces it, and when neither passes no material is
                // created.
                shader = FindAndCheckShader("KA Effects/FXAA Preset A");
            }
            if (IsConsole()) {
                shader = FindAndCheckShader("KA Effects/FXAA III (Console)");
            }

            if (shader) {
                materialFXAA = CreateMaterial (shader, materialFXAA);
            }
        }

        public override bool IsSupported(QualityManager.QualityLevel quality) {
            return false;
        }

        public override void OnRenderImage(RenderTexture source, RenderTexture destination, QualityManager.QualityLevel quality, Camera cam) {
            // Raises anisotropic filtering on the source only for this blit and then resets it to
            // 0.
            source.anisoLevel = 4;
            Graphics.Blit (source, destination, materialFXAA);
            source.anisoLevel = 0;
        }

        public override void PlayAnimation(object effectParameters, float tweenDuration, AnimationFinishedCallback callback) {
            base.PlayAnimation(effectParameters, tweenDuration, callback);
            // Playing the effect switches it on once the base animation handling has run.
            _isEnabled = true;
        }
    }
}
